/*
 * A singleton holding an iterator that yields until Singleton<Quest>.IsTerminated is true. Next
 * advances it one step and does nothing else.
 */
using System.Collections;
using Core.Utils;
using UnityEngine;

namespace App
{
    namespace Data
    {
        public class Quest : Singleton<Quest>
        {
            protected IEnumerator itar;
            public Quest() { itar = GetEnumerator(); }
            public void Next() { itar.MoveNext(); }

            protected IEnumerator GetEnumerator()
            {
                while ( !Singleton<Quest>.IsTerminated ) { yield return null; }
            }
        }
    }
}
