/*
 * Sends a character index and a costume index to _costume_set. The reply adds no fields of its
 * own.
 */
using UnityEngine;

namespace App.Net
{
    public class CostumeSet
    {
        public class Req : ReqBase
        {
            public int charIdx;
            public int idx;
            public Req()
            {
                api = "_costume_set";
            }
        }

        public class Ack : AckBase
        {
        }
    }
}
