/*
 * Pooled record of one pending request, holding its ReqBase, receive callback, retry count and
 * ttl. CleanUp clears every field, so a reused instance carries nothing over.
 */
using UnityEngine;

namespace App.Net {
    public class WaitMsg : Core.Utils.PooledObject {
        public ReqBase          req;
        public OnNetRecv        recv;
        public int              retry;
        public long             ttl;
        public long             __t1 = 0;
        public long             __t2 = 0;

        public override void CleanUp() {
            recv = null;
            req = null;
            retry = 0;
            ttl = 0;
            __t1 = 0;
            __t2 = 0;
        }
    }
}
