/*
 * Fetches ranking lists as zlib-compressed JSON from URLs built from Global.Info.S3 and
 * Global.Info.Branch, through Net.TransQueue. Results and errors reach the caller through the
 * OnRecv delegate. GetTopRanking caches each decoded result per URL until its ttl passes. The
 * daily stage ranking is also indexed by nick for each day and by ranking position. The defense
 * battle ranking keeps only past days' results, with no expiry.
 */
using System;
using System.Collections.Generic;
using App.Net;

namespace App
{
    namespace Data
    {
        public class Ranking
        {
            /// <summary>
            /// error is non-null on failure; ack carries the decoded response, or a fresh empty
            /// object when the body was empty.
            /// </summary>
            public delegate void OnRecv(Exception error, object ack = null);

            /// <summary>
            /// Keyed by URL without the version query; values are cast to RankTopList.BaseAck when
            /// read.
            /// </summary>
            private Dictionary<string, object> topRankMap = new Dictionary<string, object>();
            /// <summary>
            /// Indexed directly by ranking number; after the first successful load it holds
            /// positions 0 through 100.
            /// </summary>
            private List<RankTopList.DailyStageAck.Summary> stageRanks = new List<RankTopList.DailyStageAck.Summary>();
            //해당일 데이터 존재 여부 검사( 0 == stageRanks.Length ? false : true )
            private Dictionary<string/*yyMMdd*/, StringMap<int>> stageRankMap = new Dictionary<string, StringMap<int>>();

            /// <summary>
            /// Decoded defense battle results for past days, keyed by URL.
            /// </summary>
            private Dictionary<string/*url*/, MineRankingAck> previous = new Dictionary<string, MineRankingAck>();

            public Ranking() {}
            
            public void GetPvPTop(int league, int group, OnRecv onRecv)
            {
                try
                {
                    DateTime now = Global.Utils.ToLocalTime();
                    // The six-digit local date is part of the file name, so each day, league and
                    // group maps to its own URL and cache entry.
                    string yyMMdd = string.Format("{0:yyMMdd}", now);
                    // default
                    string url = string.Format("{0}/{1}/rank/pvp/pvp.rank.{2}.{3}.{4}", Global.Info.S3, Global.Info.Branch, yyMMdd, league, group);
                    Core.Utils.AppLogger.Debug(url);
                    // The type argument picks the JSON shape the body is decoded into.
                    GetTopRanking<RankTopList.PvPAck>(url, onRecv);
                }
                catch (Exception err)
                {
                    // Reports failures raised while building the URL or starting the request,
                    // passing only the error.
                    onRecv(err);
                }
            }
            
            public void GetCandyUserTop(OnRecv onRecv)
            {
                try
                {
                    // The guild season index is in the file name, so each season has its own file
                    // and cache entry.
                    string url = string.Format("{0}/{1}/rank/candy/candy.rank.user.{2}", Global.Info.S3, Global.Info.Branch, Global.Data.Guild.Season.idx);
                    Core.Utils.AppLogger.Debug(url);
                    GetTopRanking<RankTopList.CandyUserAck>(url, onRecv);
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

            public void GetCandyGuildTop(OnRecv onRecv)
            {
                try
                {
                    string url = string.Format("{0}/{1}/rank/candy/candy.rank.guild.{2}", Global.Info.S3, Global.Info.Branch, Global.Data.Guild.Season.idx);
                    Core.Utils.AppLogger.Debug(url);
                    GetTopRanking<RankTopList.CandyGuildAck>(url, onRecv);
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

            public void GetKingdomTop(OnRecv onRecv)
            {
                try
                {
                    string url = string.Format("{0}/{1}/rank/kingdom/kingdom.rank", Global.Info.S3, Global.Info.Branch);
                    GetTopRanking<RankTopList.KingdomAck>(url, onRecv);
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

            public void GetStageTop(OnRecv onRecv)
            {
                try
                {
                    DateTime now = Global.Utils.ToLocalTime();
                    // Stage ranking always reads the previous local day's file.
                    string yyMMdd = string.Format("{0:yyMMdd}", now.AddDays(-1));

                    string url = string.Format("{0}/{1}/rank/stage/stage.rank.{2}", Global.Info.S3, Global.Info.Branch, yyMMdd);
                    Core.Utils.AppLogger.Debug(url);
                    // The caller's callback runs before the indexes below are updated, so inside
                    // it GetStageTopRanker still finds no entry for that day.
                    GetTopRanking<RankTopList.DailyStageAck>(url, (err, ack) =>
                    {
                        try
                        {
                            if (null != onRecv)
                            {
                                onRecv(err, ack);
                            }
                            if (null != err)
                            {
                                return;
                            }

                            // Seeding 101 nulls on first use lets the loop below assign by ranking
                            // number without growing the list.
                            if (0 >= stageRanks.Count)
                            {
                                for (int k = 0; k <= 100; ++k)
                                {
                                    stageRanks.Add(null);
                                }
                            }

                            RankTopList.DailyStageAck dailyAck = (RankTopList.DailyStageAck) ack;
                            // An empty list removes the cached URL so the next call fetches again.
                            // No day entry is stored, so GetStageTopRanker keeps returning null.
                            if (0 == dailyAck.ranker.Count)
                            {
                                topRankMap.Remove(url);
                                return;
                            }

                            StringMap<int> rankMap = new StringMap<int>();
                            for (int i = 0; i < dailyAck.ranker.Count; ++i)
                            {
                                RankTopList.DailyStageAck.Summary summary = dailyAck.ranker[i];
                                // A nick that appears twice keeps its last ranking.
                                rankMap[summary.nick] = summary.ranking;
                                // stageRanks is not cleared between days, so positions missing
                                // from a new list keep earlier entries.
                                stageRanks[summary.ranking] = summary;
                            }

                            stageRankMap[yyMMdd] = rankMap;
                        }
                        catch (Exception e)
                        {
                            // Errors while indexing are only logged, since onRecv has already been
                            // called.
                            Core.Utils.AppLogger.OnException(e);
                        }
                    });
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

            /// <summary>
            /// Returns the nick-to-rank map for the previous day. When it is not loaded yet, it
            /// starts a fetch and returns null, so callers must try again later.
            /// </summary>
            public StringMap<int> GetStageTopRanker(OnRecv onRecv = null)
            {
                DateTime now = Global.Utils.ToLocalTime();
                string yyMMdd = string.Format("{0:yyMMdd}", now.AddDays(-1));
                if (false == stageRankMap.ContainsKey(yyMMdd))
                {
                    GetStageTop(onRecv);
                    return null;
                }
                
                return stageRankMap[yyMMdd];
            }

            public int GetMyStageRank()
            {
                if (!Global.Data.User.IsLoaded)
                {
                    return 0;
                }
                StringMap<int> rankMap = GetStageTopRanker();
                
                if (null == rankMap)
                {
                    // The empty callback only starts the load; this call returns 0 until the data
                    // arrives.
                    GetStageTop((err, rankAck) =>
                    {
                    });
                    return 0;
                }

                // A nick outside the list gives 0, the same as when no data is loaded.
                if (false == rankMap.ContainsKey(Global.Data.User.Nick))
                {
                    return 0;
                }
                
                return rankMap[Global.Data.User.Nick];
            }

            public int GetStageRank(string nick)
            {
                StringMap<int> rankMap = GetStageTopRanker();

                int rank = 0;
                if (null != rankMap && rankMap.ContainsKey(nick))
                    rank = rankMap[nick];

                return rank;
            }
            
            /// <summary>
            /// With isList a zero-based row becomes a ranking number, so row 0 returns rank 1. A
            /// negative or too-large rank returns null, as does any rank before the first load,
            /// while the list is still empty.
            /// </summary>
            public RankTopList.DailyStageAck.Summary GetStageRankInfo(int rank, bool isList = false)
            {
                if (isList)
                {
                    ++rank;
                }
                if (null == stageRanks || rank >= stageRanks.Count || 0 > rank)
                {
                    return null;
                }

                return stageRanks[rank];
            }

            /// <summary>
            /// Counts nicks in the previous day's map, or 0 when that day is not loaded; it never
            /// starts a fetch.
            /// </summary>
            public int GetStageRankCount()
            {
                DateTime now = Global.Utils.ToLocalTime();
                string yyMMdd = string.Format("{0:yyMMdd}", now.AddDays(-1));

                if (false == stageRankMap.ContainsKey(yyMMdd))
                {
                    return 0;
                }

                return stageRankMap[yyMMdd].Count;
            }

            protected void GetTopRanking<T>(string url, OnRecv onRecv) where T : new()
            {
                try
                {
                    // A cached entry is used while Global.Utils.Secs() is below its ttl. For
                    // example, Secs 1000 with ttl 1060 returns the cached ack without a request,
                    // while Secs 1060 fetches again.
                    if (topRankMap.ContainsKey(url))
                    {
                        RankTopList.BaseAck ack = (RankTopList.BaseAck) topRankMap[url];
                        if ( Global.Utils.Secs() < ack.ttl )
                        {
                            Core.Utils.AppLogger.Debug(string.Format("cached : {0}", url));
                            onRecv(null, ack);
                            return;
                        }
                    }

                    // The current file time is appended as a version query so each request URL
                    // differs, while the cache key stays the plain url.
                    Net.TransQueue.Inst.AddJob(string.Format("{0}?version={1}", url, DateTime.Now.ToFileTime()), delegate(object sender, string error, string body)
                    {
                        try
                        {
                            // An empty body gives the caller a default T and is not cached.
                            if (null == body || 0 >= body.Length)
                            {
                                onRecv(null, new T());
                                return;
                            }

                            // The body string is unzipped to JSON before decoding.
                            string json = Core.Utils.Zlib.UnZip(body);
                            Core.Utils.AppLogger.Debug(json);

                            T ret = Core.Utils.NJson.Decode<T>(json);
                            // The decoded result is cached before the callback runs, so a call
                            // made from inside the callback hits the cache if its ttl is still
                            // ahead.
                            topRankMap[url] = ret;
                            onRecv(null, ret);
                        }
                        catch (Exception err)
                        {
                            onRecv(err, null);
                        }
                    });
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

            public void GetDefenseBattleTop(bool is_current, OnRecv onRecv)
            {
                try
                {
                    DateTime now = Global.Utils.ToLocalTime();
                    // This feed uses a dashed four-digit-year date, unlike the other ranking
                    // files, and picks today or yesterday.
                    string ymd = is_current
                        ? string.Format("{0:yyyy-MM-dd}", now)
                        : string.Format("{0:yyyy-MM-dd}", now.AddDays(-1));
                    string url = string.Format("{0}/{1}/rank/mine/mine.{2}", Global.Info.S3, Global.Info.Branch, ymd);
                    Core.Utils.AppLogger.Debug(url);

                    // Only past days are served from memory, with no ttl. The current day is
                    // always fetched again.
                    if (!is_current && previous.ContainsKey(url))
                    {
                        onRecv(null, previous[url]);
                        return;
                    }

                    Net.TransQueue.Inst.AddJob(string.Format("{0}?version={1}", url, DateTime.Now.ToFileTime()), delegate (object sender, string error, string body)
                    {
                        try
                        {
                            if (null == body || 0 >= body.Length)
                            {
                                // An empty body gives an empty result, which is not stored in
                                // previous.
                                onRecv(null, new MineRankingAck());
                                return;
                            }

                            string json = Core.Utils.Zlib.UnZip(body);
                            Core.Utils.AppLogger.Debug(json);

                            MineRankingAck ret = Core.Utils.NJson.Decode<MineRankingAck>(json);
                            onRecv(null, ret);

                            // Dictionary.Add throws on a duplicate key, and two overlapping
                            // requests for the same past day can both reach this point, so the key
                            // is checked first.
                            if (!is_current && !previous.ContainsKey(url))
                            {
                                previous.Add(url, ret);
                            }
                        }
                        catch (Exception err)
                        {
                            onRecv(err, null);
                        }
                    });
                }
                catch (Exception err)
                {
                    onRecv(err);
                }
            }

        }//class
    }//Data
}//App
