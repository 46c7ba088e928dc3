/*
 * Pooled record for one HTTP job: TransQueue fills it through Init, reads url, body and TTL to
 * send the request, passes it back to onRecv, and CleanUp resets every field before the item is
 * reused.
 */
using Core.Utils;

namespace App.Net
{
    public class JobItem : PooledObject
    {
        public string url;
        public byte[] body;
        public OnRecv onRecv;
        protected long tid;
        protected float ttl;
        protected int retry;

        public JobItem() { }

        public long Tid { get { return tid; } }
        public float TTL { get { return ttl; } }
        public int Retry { get { return retry; } }

        public void Init(long tid, string url, OnRecv onRecv, string body = null, object tag = null, float ttl = 0.0f)
        {
            this.tid = tid;
            this.url = url;
            // Uses += so the handler is combined with any delegate already held; CleanUp nulling
            // onRecv keeps a recycled item from also firing an earlier caller's handler.
            this.onRecv += onRecv;
            if(body != null)
                this.body = System.Text.Encoding.Default.GetBytes(body);
            this.ttl = ttl;
            SetTag(tag);
        }

        public void AddRetry()
        {
            ++retry;
        }

        public override void CleanUp()
        {
            tid = 0;
            ttl = 0;
            retry = 0;
            url = string.Empty;
            body = null;
            onRecv = null;
        }
    }
}
