/*
 * Wraps a network pet record; PetId reads and writes straight through to that record's petId
 * field.
 */
using UnityEngine;

namespace App
{
    namespace Data
    {
        public class Pet : Unit
        {
            protected Net.Pet pBase;
            public Pet(Net.Pet iBase) : base(iBase)
            {
                pBase           = iBase;
            }

            public long PetId { get { return pBase.petId; } set { pBase.petId = value; } }
        }//class
    }//Data
}//App
