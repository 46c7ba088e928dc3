/*
 * Shows ads through a list of named providers and relays each provider's result to the caller
 * once. Show picks the provider whose Name matches, stores the caller's callback in pNext and
 * hands the provider OnAdvResult. OnAdvResult forwards the result and clears pNext. Info turns a
 * JSON map into per-service ad-type lookups, with a fallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using App.Enum;
using Core.Utils;

namespace Platform
{

    /***********************************************************************************************************/
    // https://developers.ironsrc.com/ironsource-mobile/unity/rewarded-video-for-unity/#step-15
    // https://ironsourcemediation.s3.amazonaws.com/downloads/unity/index.html
    
    public class Ads : MonoBehaviour
    {

        /// <summary>
        /// Filled in Awake with a single IronAds component added to the same GameObject.
        /// </summary>
        private List<AdsBase> adsList;
        protected OnAdvResult pNext;

        /***********************************************************************************************************/
        /*
        */
        private void Awake()
        {
            adsList = new List<AdsBase>();
            adsList.Add(gameObject.AddComponent<IronAds>());
        }

        /***********************************************************************************************************/
        /*
        */
        public void Show(OnAdvResult pResult, string placementId, string name = null)
        {
            try
            {
                // If name is null or no provider matches, Show returns without ever calling
                // pResult.
                if (name != null)
                {
                    for (int n = 0; n < adsList.Count; n++)
                    {
                        AdsBase pAds = adsList[n];
                        if (pAds.Name != name)
                            continue;

                        // Stored before the provider starts so OnAdvResult has a target. A second
                        // Show before a result arrives replaces the first caller.
                        pNext = pResult;
                        // NOTE: 오늘의 선물상자 충전시간 적용을 위해 전역 설정을 여기로 이동합니다.
                        Global.Info.NextOffLimit = (int)Singleton<Table.Manager>.Inst.Reader.CONST["Offline_Delay"].Value;
                        // Routing through OnAdvResult instead of pResult means the stored callback
                        // is cleared after its first result.
                        pAds.Show(new OnAdvResult(OnAdvResult), placementId);
                       
                        return;
                    }
                }
            }
            catch (System.Exception __e)
            {
                // If anything in the lookup or provider call throws, the caller still gets FAILED.
                pResult(ADS_RESULT.FAILED);
                AppLogger.OnException(__e, false);
            }
        }

        /***********************************************************************************************************/
        /*
        */
        protected void OnAdvResult(ADS_RESULT result)
        {
            try
            {
                // A result that arrives with no pending callback is logged as an exception and
                // dropped.
                if (pNext == null)
                    throw new System.Exception("__callback_null");

                pNext(result);
                pNext = null;
            }
            catch (Exception __e)
            {
                AppLogger.OnException(__e, false);
            }
        }

        protected System.Collections.IEnumerator WaitForResult()
        {
            float waitTime = 5f;
            // Each resume subtracts one frame's deltaTime rather than the 0.02 s waited, so the 5
            // s budget counts frame time.
            while (waitTime > 0f)
            {
                waitTime -= Time.deltaTime;
                yield return new WaitForSeconds(0.02f);
            }

            // On expiry the caller gets FAILED, but pNext is left set.
            if (pNext != null)
            {
                AppLogger.Debug("Ads.WaitForResult.EXPIRED.");
                pNext(ADS_RESULT.FAILED);
            }
        }

        /***********************************************************************************************************/
        /*
        */
        public class Info
        {
            public class Map : Dictionary<string, Dictionary<string, string>> { }
            protected Map iMap;

            /***********************************************************************************************************/
            /*
         	*/
            public Info(string json)
            {
                // Expects JSON shaped as service → domain → string value.
                iMap = NJson.Decode<Map>(json);
            }

            /***********************************************************************************************************/
            /*
            */
            public string Get(string service, string domain)
            {
                if (iMap.ContainsKey(service))
                {
                    Dictionary<string, string> pAdvMap = iMap[service];
                    if (pAdvMap.ContainsKey(domain))
                        return pAdvMap[domain];
                }

                // Fallback when the service or domain is missing: Get("x", "gold") gives
                // "rewardedVideo", and any other domain gives "video".
                return domain == "gold" ? "rewardedVideo" : "video";
            }
        }
    }
}
