/*
 * Buys a costume by index through _costume_buy. The reply returns the remaining assets and the
 * costume obtained.
 */
using UnityEngine;

namespace App.Net
{
    public class CostumeBuy
    {
        public class Req : ReqBase
        {
            public int idx;
            public Req(int idx)
            {
                api = "_costume_buy";
                this.idx = idx;
            }
        }

        public class Ack : AckBase
        {
            public Asset remain;
            public Costume costume;
        }
    }
}
