/*
 * Runs queued HTTP jobs one at a time, oldest first, from a single enumerator that the caller
 * advances by calling Next, typically once per frame. AddJob takes a JobItem from the pool and
 * appends it. The enumerator sends a GET when the body is null and a POST with
 * Global.Info.HttpHeader otherwise, then polls until the request finishes or times out. It then
 * hands the item to OnMessage or OnError, which remove jobs[0] and, when the job ends, invoke
 * onRecv and return the item to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core.Utils;

namespace App.Net
{
    public class TransQueue : Core.Utils.Singleton<TransQueue>
    {
        protected List<JobItem>		jobs = new List<JobItem>();
        protected bool		bWorking;
        protected Dictionary<string, bool> retryMap;
        protected Pool<JobItem> pool;
        protected IEnumerator		itar;
        protected string url;
        protected long tid = 1;

        protected const int MAX_RETRY = 3;

        public string URL { get { return url; } }

        public TransQueue()
        {
            retryMap = new Dictionary<string, bool> ();
            pool = new Pool<JobItem> ();
            itar = GetEnumerator();
        }

        /// <summary>
        /// Each call advances the loop by exactly one step, so no request progresses between calls.
        /// </summary>
        public void Next()
        {
            itar.MoveNext ();
        }

        protected IEnumerator GetEnumerator()
        {
            while(!IsTerminated)
            {
                if(jobs.Count == 0 || bWorking)
                {
                    yield return null;
                    continue;
                }
                bWorking = true;
                var item = jobs [0];
                WWW www;
                if(item.body == null)
                    www = new WWW(item.url);
                else
                    www = new WWW(item.url, item.body, Global.Info.HttpHeader);
                url = item.url;
                // Elapsed time is summed from Time.deltaTime once per step. With a ttl of 2.0 at
                // 60 fps, the job expires after about 120 calls to Next; a ttl of 0 disables the
                // timeout.
                var ttl = 0.0f;
                var expired = false;
                while(!www.isDone)
                {
                    ttl += Time.deltaTime;
                    if(item.TTL > 0.0f && item.TTL < ttl)
                    {
                        OnError(item, "__expired_time");
                        expired = true;
                        break;
                    }
                    yield return null;
                }
                if (expired)
                {
                    bWorking = false;
                    continue;
                }
                if(!string.IsNullOrEmpty(www.error))
                {
                    OnError(item, www.error);
                }
                else
                {
                    OnMessage(item, www.text);
                }
                bWorking = false;
                yield return null;
            }
        }

        public void AddJob(string url, OnRecv onRecv, float ttl = 0.0f)
        {
            AddJob(url, null, onRecv, null, ttl);
        }

        public void AddJob(string url, string body, OnRecv onRecv, object tag = null, float ttl = 0.0f)
        {
            var obj = pool.GetObject ();
            obj.Init(tid++, url, onRecv, body, tag, ttl);
            jobs.Add(obj);
        }

        protected void OnError(JobItem item, string error)
        {
            // Index 0 is always the job just run, since only the head job is ever in flight and
            // AddJob only appends.
            jobs.RemoveAt(0);
            // The callback and pool release happen here only when the error string is not a key in
            // retryMap, or when Retry already exceeds MAX_RETRY.
            if(retryMap.ContainsKey(error) && item.Retry <= MAX_RETRY)
            {
                item.AddRetry();
            }
            else
            {
                item.onRecv(item, error, null);
                pool.ReleaseObject(item);
            }
        }

        protected void OnMessage(JobItem item, string body)
        {
            jobs.RemoveAt(0);
            // A null error argument tells the handler the request succeeded, and the third
            // argument carries the response text.
            item.onRecv(item, null, body);
            pool.ReleaseObject(item);
        }
    }
}
