/*
 * Provides the UI layer's shared helpers: parsing colours and numbers, turning second counts and
 * DateTimes into padded or localized duration text, indexing child objects by name, caching
 * per-user PlayerPrefs integers, mapping asset and reward types to icon sprite names and display
 * names, and deciding whether billing products may be offered. The constructor loads three text
 * assets from Resources into string maps; UIText falls back to one of them, and the logo lookups
 * read the other two. The duration and reward-name methods get their unit labels and item names
 * through Global.Manager.UI.Util.UIText rather than through this instance. The billing checks
 * chain together: CheckPrecedBuy filters a series through CheckSalePeriod and CheckHistoryBuy,
 * then tests the series head with CheckSaleCondition. The UID_ methods share the startDashDic
 * cache and build their keys from Global.Data.User.Uid, so that value has to be set before they
 * are called.
 */
using System;
using System.Collections.Generic;

namespace App.UI
{
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using TBL.Data;
    using Core.Utils;
    using Table;
    using Table.Ganerate;
    using Core.BigInt;

    /// <summary>
    /// Holds a PlayerPrefs cache, three maps loaded once at construction, and the name fragments
    /// that GetAllChild matches on; every other member reads global game state.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Caches PlayerPrefs integers under the full "{uid}_localKey_{key}" string. Both
        /// UID_SaveData and UID_GetData fill it, and misses are stored too, as -100. A key that has
        /// been read once is never read from PlayerPrefs again during this object's life.
        /// </summary>
        private Dictionary<string, int> startDashDic = new Dictionary<string, int>();
        /// <summary>
        /// Text map decoded from InitData/InitUICode; UITextEarly reads it directly, and UIText
        /// uses it only when its table lookup throws.
        /// </summary>
        private Dictionary<string, string> earlyUICode;
        /// <summary>
        /// Keyed by language code; GetTitleLoge looks up the exact code first, then "EN" for an
        /// unknown code, and "KO" once a lookup has thrown.
        /// </summary>
        private Dictionary<string, string> logoTitle;
        private Dictionary<string, string> logoTitleImage;

        /// <summary>
        /// A child whose name contains any of these substrings is indexed by GetAllChild; for
        /// example, a child named "LB_Title" matches "LB".
        /// </summary>
        List<string> apply = new List<string>() { "LB", "GO", "SP" };

        /// <summary>
        /// Loads the three assets synchronously. Resources.Load returns null for a missing asset,
        /// so reading .text on it throws and the constructor fails before any map is assigned.
        /// </summary>
        public Util()
        {
            TextAsset code = Resources.Load<TextAsset>("InitData/InitUICode");
            earlyUICode = code.text.Decode<Dictionary<string, string>>();
            TextAsset title = Resources.Load<TextAsset>("InitData/LogoTitle");
            logoTitle = title.text.Decode<Dictionary<string, string>>();
            TextAsset timage = Resources.Load<TextAsset>("InitData/LogoTitleImage");
            logoTitleImage = timage.text.Decode<Dictionary<string, string>>();
        }

        /// <summary>
        /// Reparents go under parent and resets its local transform so that it sits at the parent's
        /// origin. A layer of -1 copies the parent's layer, 0 to 31 sets that layer, and any other
        /// value leaves go's layer alone. If either argument is null, nothing changes and go is
        /// still returned.
        /// </summary>
        public GameObject SetChild(GameObject parent, GameObject go, int layer = -1)
        {
            if (go != null && parent != null)
            {
                Transform t = go.transform;
                // Assigning Transform.parent keeps the world pose, so the next three lines are
                // what actually place the object at the parent's local origin with identity
                // rotation and unit scale.
                t.parent = parent.transform;
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                if (layer == -1 )
                {
                    go.layer = parent.layer;
                }
                else if (layer > -1 && layer < 32)
                {
                    go.layer = layer;
                }

                // MonoBehaviour.OnDisable(), OnEnable() 함수 재호출.
                go.SetActive(false);
                // Beyond re-running the callbacks, this toggle always leaves go active, even if it
                // was inactive before the call.
                go.SetActive(true);
            }

            return go;
        }

        /// <summary>
        /// Parses through double with the invariant culture, so "1234.5" and "1.5E10" are accepted
        /// but a comma decimal separator is not. Digits beyond double's roughly 15 to 17
        /// significant places come through rounded. A null string converts to 0, and non-numeric
        /// text throws FormatException.
        /// </summary>
        public BigInteger ConvertStringToBigInteger(string num)
        {
            return new BigInteger(Convert.ToDouble(num, System.Globalization.CultureInfo.InvariantCulture));
        }
        public string ConvertStringToDisplay(string num)
        {
            return ConvertStringToBigInteger(num).ToDisplay();
        }
        /// <summary>
        /// Expects "r,g,b,a" with decimal components, for example "255,128,0,255". Int32 parsing
        /// tolerates spaces around each part, so "255, 128, 0, 255" also works. Fewer than four
        /// parts throws IndexOutOfRangeException, and extra parts are ignored.
        /// </summary>
        public Color32 ConvertColor(string str)
        {
            string[] rgba = str.Split(',');
            Color32 color = new Color32((byte)Convert.ToInt32(rgba[0]),
                                        (byte)Convert.ToInt32(rgba[1]),
                                        (byte)Convert.ToInt32(rgba[2]),
                                        (byte)Convert.ToInt32(rgba[3]));

            return color;
        }

        /// <summary>
        /// Reads up to four two-character hex pairs in RRGGBBAA order, and alpha stays 255 unless a
        /// fourth pair is given. "FF8000" gives (255,128,0,255), while "FF8" reads only "FF" and
        /// gives (255,0,0,255). A leading '#' is not stripped, so "#FF8000" throws FormatException
        /// on its first pair.
        /// </summary>
        public Color32 ConvertColorHex(string str)
        {
            byte[] colors = new byte[4] { 0, 0, 0, 255 };

            // The second condition stops the loop once fewer than two characters remain, so an odd
            // trailing character is dropped instead of throwing from Substring.
            for (int index = 0; index < 4 && index * 2 + 2 <= str.Length; index++)
            {
                colors[index] = Convert.ToByte(str.Substring(index * 2, 2), 16);
            }

            return new Color32(colors[0], colors[1], colors[2], colors[3]);
        }

        /// <summary>
        /// Splits seconds into hours (not wrapped at 24), minutes and seconds, and pads single
        /// digits with a leading zero. For 3725 seconds, type 1 gives "01:02:05", type 2 drops the
        /// hours and gives "02:05", and type 3 gives "01:03" because the 5 leftover seconds round
        /// the minutes up. Any other type returns an empty string.
        /// </summary>
        public string ConvertSecToTimeString(long sec, int type = 1)
        {
            int hour = (int)sec / 3600;
            int min = ((int)sec % 3600) / 60;
            int s = ((int)sec % 3600) % 60;

            // Here 0 + string is string concatenation, so 7 becomes "07"; values with two or more
            // digits, such as 125 hours, are left as they are.
            string hourStr = (hour.ToString().Length < 2 ? 0 + hour.ToString() : hour.ToString());
            string minStr = (min.ToString().Length < 2 ? 0 + min.ToString() : min.ToString());
            string sStr = (s.ToString().Length < 2 ? 0 + s.ToString() : s.ToString());

            switch (type)
            {
                case 1:
                    return string.Concat(hourStr, ":", minStr, ":", sStr);
                case 2:
                    return string.Concat(minStr, ":", sStr);
                case 3:
                    // Type 3 shows no seconds, so any remainder counts as a whole extra minute;
                    // this acts as a ceiling on the minute value.
                    if (s > 0)
                    {
                        min++;
                        minStr = (min.ToString().Length < 2 ? 0 + min.ToString() : min.ToString());
                    }
                    return string.Concat(hourStr, ":", minStr);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reports only the largest non-zero unit, with its localized label: days, then hours, then
        /// minutes, otherwise seconds. Because the day branch comes first, hour is only used below
        /// 86400 seconds and so stays under 24. For example, 5400 gives "1 " plus the hour label,
        /// 90 gives "1 " plus the minute label, and 0 gives "0 " plus the seconds label.
        /// </summary>
        public string ConvertSecToTimeUnitString(long sec)
        {
            int day = (int)sec / 86400;
            int hour = (int)sec / 3600;
            int min = ((int)sec % 3600) / 60;
            int s = ((int)sec % 3600) % 60;

            string timeText = string.Empty;

            if (day > 0)
            {
                timeText = string.Concat(day, " ", Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_148));
            }
            else if (hour > 0)
            {
                timeText = string.Concat(hour, " ", Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_149));
            }
            else if (min > 0)
            {
                timeText = string.Concat(min, " ", Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_150));
            }
            else
            {
                timeText = string.Concat(s, " ", Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_151));
            }

            return timeText;
        }

        /// <summary>
        /// Type 1 shows two units (days and hours, or hours and minutes) or minutes alone; type 2
        /// shows only the largest unit. Seconds are always dropped, so anything under 60 reads as 0
        /// minutes. For 93784 seconds (1 d 2 h 3 m 4 s), type 1 gives "1"+day label+"2"+hour label,
        /// and type 2 gives "1"+day label. No separator is inserted between units, and any other
        /// type returns an empty string.
        /// </summary>
        public string ConvertSecToTimeTypeString(long sec, int type)
        {
            long day = sec / 86400;
            long hour = sec / 3600;
            long min = (sec % 3600) / 60;

            string timeText = string.Empty;

            switch (type)
            {
                case 1:
                    if (day > 0)
                    {
                        timeText += day + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121);
                        // hour was computed above as total hours (26 for 93784), so it is
                        // recomputed here as the hours left within the current day (2).
                        hour = (sec % 86400) / 3600;
                        timeText += hour + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                    }
                    else if (hour > 0)
                    {
                        timeText += hour + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                        timeText += min + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    }
                    else
                        timeText = min + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    break;
                case 2:
                    if (day > 0)
                        timeText = day + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121);
                    else if (hour > 0)
                        timeText = hour + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                    else
                        timeText = min + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    break;
            }

            return timeText;
        }

        /// <summary>
        /// Measures from the value of Global.Utils.ToLocalTime() to date and formats with the same
        /// type rules as the seconds overload, using TimeSpan's Hours (0 to 23) and Minutes (0 to
        /// 59) components. A date that has already passed reaches the minutes branch, which then
        /// shows a zero or negative count.
        /// </summary>
        public string ConvertSecToTimeTypeString(DateTime date, int type)
        {
            string timeText = string.Empty;

            TimeSpan t = date - Global.Utils.ToLocalTime();

            switch (type)
            {
                case 1:
                    if (t.Days > 0)
                    {
                        timeText += t.Days + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121);
                        timeText += t.Hours + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                    }
                    else if (t.Hours > 0)
                    {
                        timeText += t.Hours + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                        timeText += t.Minutes + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    }
                    else
                        timeText = t.Minutes + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    break;
                case 2:
                    if (t.Days > 0)
                        timeText = t.Days + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121);
                    else if (t.Hours > 0)
                        timeText = t.Hours + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122);
                    else
                        timeText = t.Minutes + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123);
                    break;
            }

            return timeText;
        }

        /// <summary>
        /// Describes how long ago prev was: it writes the non-zero days, hours and minutes, each
        /// followed by a space, and shows seconds only when all three are zero. For 1 d 0 h 5 m 10
        /// s it produces "1 &lt;day&gt; 5 &lt;min&gt; ", skipping hours and seconds. With
        /// isDisplay, a space and a suffix label are appended, so the suffix follows two spaces.
        /// </summary>
        public string ConvertTimeToLang(DateTime now, DateTime prev, bool isDisplay = true)
        {
            string timeText = string.Empty;

            TimeSpan t = now - prev;

            // Only the seconds component is tested. Any negative span still ends up as "0" plus
            // the seconds label: -90 s takes the else branch, and an exact -2 min passes the test
            // but adds nothing, so the seconds fallback prints 0.
            if (t.Seconds >= 0)
            {
                if (t.Days > 0)
                {
                    timeText += t.Days + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121) + " ";
                }

                if (t.Hours > 0)
                {
                    timeText += t.Hours + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122) + " ";
                }

                if (t.Minutes > 0)
                {
                    timeText += t.Minutes + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123) + " ";
                }

                // The seconds line is a fallback only; as soon as a larger unit has been written,
                // seconds are left out.
                if (timeText == string.Empty)
                {
                    timeText += t.Seconds + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_Character_024) + " ";
                }
            }
            else
            {
                timeText += 0 + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_Character_024) + " ";
            }

            if (isDisplay)
            {
                timeText += " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_124);
            }

            return timeText;
        }

        /// <summary>
        /// Same construction as ConvertTimeToLang, applied to the time remaining until later. A
        /// later time that has already passed therefore renders as zero seconds.
        /// </summary>
        public string ConvertLaterTimeToLang(DateTime now, DateTime later, bool isDisplay = true)
        {
            string timeText = string.Empty;

            TimeSpan t = later - now;

            if (t.Seconds >= 0)
            {
                if (t.Days > 0)
                {
                    timeText += t.Days + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_121) + " ";
                }

                if (t.Hours > 0)
                {
                    timeText += t.Hours + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_122) + " ";
                }

                if (t.Minutes > 0)
                {
                    timeText += t.Minutes + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_123) + " ";
                }

                if (timeText == string.Empty)
                {
                    timeText += t.Seconds + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_Character_024) + " ";
                }
            }
            else
            {
                timeText += 0 + " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_Character_024) + " ";
            }

            if (isDisplay)
            {
                timeText += " " + Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_124);
            }

            return timeText;
        }


        /// <summary>
        /// Indexes the generated IAP table by the user's nation, then market, then product index,
        /// and returns the price string stored there. Any failure along that chain, such as a
        /// missing key at any level, is passed to OnException, and the method then returns
        /// "Unknown".
        /// </summary>
        public string GetGoodsCountryPrice(int idx)
        {
            try
            {
                string country = Global.Data.User.Nation;
                int market = Global.Data.User.Market;
                CIAP iap = Singleton<Manager>.Inst.GenData.Iaps[country][market][idx];
                return iap.Price;
            }
            catch (Exception e)
            {
                e.OnException();
            }

            return "Unknown";
        }

        /// <summary>
        /// Walks the whole hierarchy under parent (but not parent itself) depth-first and returns
        /// matching objects keyed by GameObject name.
        /// </summary>
        public Dictionary<string, UnityNode> GetAllChild(Transform parent)
        {
            Dictionary<string, UnityNode> datas = new Dictionary<string, UnityNode>();
            SetChild(parent, datas);
            return datas;
        }

        /// <summary>
        /// The recursive call sits inside the try. If Add throws because the name is already
        /// present, the warning is logged and that child's descendants are not visited. The first
        /// object with a given name wins, and its siblings are still processed.
        /// </summary>
        void SetChild(Transform parent, Dictionary<string, UnityNode> datas)
        {
            var cnt = parent.childCount;
            for (int i = 0; i < cnt; ++i)
            {
                var child = parent.GetChild(i);
                try
                {
                    // The break makes sure a name that contains more than one fragment, such as
                    // "LB_GO", is added only once.
                    for (int j = 0, jmax = apply.Count; j < jmax; j++)
                    {
                        if (child.gameObject.name.Contains(apply[j]))
                        {
                            datas.Add(child.gameObject.name, new UnityNode(child));
                            break;
                        }
                    }

                    SetChild(child, datas);
                }
                catch
                {
                    AppLogger.Warn(string.Format("__GameObject.Name.Rock. Parent_Namt:{0} Name:{1}", parent.gameObject.name, child.gameObject.name));
                }
            }
        }

        /// <summary>
        /// Shuffles in place by doing Count swaps, each between two indices drawn independently;
        /// the two may coincide, which leaves the list unchanged for that round. Random.Range with
        /// int arguments excludes the maximum, so the indices stay in bounds. An empty list is
        /// returned untouched.
        /// </summary>
        public void ShuffleList<T>(List<T> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                int randomIndex1 = UnityEngine.Random.Range(0, list.Count);
                int randomIndex2 = UnityEngine.Random.Range(0, list.Count);

                T item_1 = list[randomIndex1];
                list[randomIndex1] = list[randomIndex2];
                list[randomIndex2] = item_1;
            }
        }

        /// <summary>
        /// Returns the table text for code when present, and the code itself when the key is simply
        /// missing; the early map is not consulted in that case. Only when reaching the table
        /// throws does it log a warning, then try earlyUICode, and finally return the code.
        /// </summary>
        public string UIText(string code)
        {
            try
            {
                if (Singleton<Manager>.Inst.Reader.UIText.ContainsKey(code))
                {
                    CUIText txt = Singleton<Manager>.Inst.Reader.UIText[code];
                    return txt.Text;
                }
                return code;
            }
            catch (Exception e)
            {
                AppLogger.Warn("UIText Error : {0}, code : {1}", e.Message, code);

                if (earlyUICode.ContainsKey(code))
                {
                    return earlyUICode[code];
                }
                else
                {
                    return code;
                }
            }
        }

        /// <summary>
        /// Reads only the map loaded by the constructor and does not touch the Manager's tables; an
        /// unknown code comes back unchanged.
        /// </summary>
        public string UITextEarly(string code)
        {
            if (earlyUICode.ContainsKey(code))
            {
                return earlyUICode[code];
            }

            return code;
        }

        /// <summary>
        /// Builds a per-user key, for example uid 42 and key "Tut" give "42_localKey_Tut", then
        /// updates the cache and writes the value to PlayerPrefs. Save runs on every call, so each
        /// value is persisted straight away rather than at shutdown.
        /// </summary>
        public void UID_SaveData(string key, int value)
        {
            string tmpKey = string.Format("{0}_{1}_{2}", Global.Data.User.Uid, "localKey", key);
            if (startDashDic.ContainsKey(tmpKey))
                startDashDic[tmpKey] = value;
            else
                startDashDic.Add(tmpKey, value);

            PlayerPrefs.SetInt(tmpKey, value);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns the cached value if there is one, otherwise reads PlayerPrefs; a key that was
        /// never stored yields -100. That result is cached, so later reads do not see a value that
        /// other code writes directly to PlayerPrefs. A caller cannot tell a saved -100 from a
        /// missing value.
        /// </summary>
        public int UID_GetData(string key)
        {
            string tmpKey = string.Format("{0}_{1}_{2}", Global.Data.User.Uid, "localKey", key);
            if (startDashDic.ContainsKey(tmpKey))
                return startDashDic[tmpKey];

            int storedValue = -100;
            if (PlayerPrefs.HasKey(tmpKey))
            {
                storedValue = PlayerPrefs.GetInt(tmpKey);
            }

            // Add is safe here because the ContainsKey check above returned false.
            startDashDic.Add(tmpKey, storedValue);
            return storedValue;
        }

        /// <summary>
        /// An unknown language code falls back to the "EN" entry. If any lookup throws, for example
        /// ContainsKey on a null code or a map without "EN", the error is logged and the "KO" entry
        /// is returned, and that lookup itself throws when "KO" is absent.
        /// </summary>
        public string GetTitleLoge(string lang)
        {
            try
            {
                if (logoTitle.ContainsKey(lang))
                {
                    return logoTitle[lang];
                }
                else
                {
                    return logoTitle["EN"];
                }
            }
            catch (Exception e)
            {
                AppLogger.Warn("UIText Error : {0}, local : {1}", e.Message, lang);

                return logoTitle["KO"];
            }
        }

        /// <summary>
        /// Same lookup order as GetTitleLoge (exact code, then "EN", then "KO" after an exception),
        /// applied to the image map.
        /// </summary>
        public string GetTitleImgae(string lang)
        {
            try
            {
                if (logoTitleImage.ContainsKey(lang))
                {
                    return logoTitleImage[lang];
                }
                else
                {
                    return logoTitleImage["EN"];
                }
            }
            catch (Exception e)
            {
                AppLogger.Warn("UIText Error : {0}, local : {1}", e.Message, lang);

                return logoTitleImage["KO"];
            }
        }

        /// <summary>
        /// Composes a support mail: the address comes from Global.Info.Etc["email"], the subject is
        /// localized, and the body lists the user's nick and uid, device and graphics details, a
        /// localized line and the log text from GameManager. Subject and body are escaped before
        /// Application.OpenURL opens the mailto link. Any exception along the way goes to
        /// OnException, and no mail is opened.
        /// </summary>
        public void InitInquiry()
        {
            try
            {
                string email = Global.Info.Etc["email"];
                string subject = EscapeURL(Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_086));
                string body = EscapeURL("NICK : " + Global.Data.User.Nick + "\n" +
                                        "UID : " + Global.Data.User.Uid + "\n" +
                                        "Device ID : " + SystemInfo.deviceUniqueIdentifier + "\n" +
                                        "Device Model : " + SystemInfo.deviceModel + "\n" +
                                        "Device Type : " + SystemInfo.deviceType + "\n" +
                                        "System Momory Size : " + SystemInfo.systemMemorySize + "\n" +
                                        "Operating System : " + SystemInfo.operatingSystem + "\n" +
                                        "Graphics Device Name : " + SystemInfo.graphicsDeviceName + "\n" +
                                        "Graphics Memory Size : " + SystemInfo.graphicsMemorySize + "\n" +
                                        "Graphics Shader Level : " + SystemInfo.graphicsShaderLevel + "\n" +
                                        Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_088) + "\n\n" +
                                        "-----------------------------------------\n" +
                                        GameManager.Inst.GetLogMessage() + "\n" +
                                        "-----------------------------------------\n");

                Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);

            }
            catch (Exception e)
            {
                e.OnException();
            }
        }

        private string EscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        public bool CheckSpecialText(string name)
        {
            // Inside a verbatim string "" is one quote. The class matches whitespace, '[' and any
            // of ~ / ! @ # $ % ^ & * ( ) = + | \ : ; ? " < > '. Letters, digits, '-', '_' and '.'
            // are not in it, so "Hero_1" returns false and "Hero 1" returns true.
            string strRegex = @"[[~/\s!@\#$%^&*\()\=+|\\/:;?""<>']";

            var reg = new System.Text.RegularExpressions.Regex(strRegex);

            return reg.IsMatch(name);
        }

        /// <summary>
        /// 등급에 따른 텍스트 문자열(마스터, 관리자, 정예, 일반)
        /// </summary>
        /// <param name="grade"></param>
        /// <returns></returns>
        public string GetStrGuildGrade(int grade)
        {
            string gradeText = string.Empty;
            // The int is cast straight to the enum; any value other than the four listed grades
            // falls through and returns an empty string.
            switch ((Enum.GUILD_MEM_GRD)grade)
            {
                case Enum.GUILD_MEM_GRD.MASTER:
                    gradeText += Global.Manager.UI.Util.UIText(eTEXTID.UI_GUILD_018);
                    break;
                case Enum.GUILD_MEM_GRD.ADMIN:
                    gradeText += Global.Manager.UI.Util.UIText(eTEXTID.UI_GUILD_019);
                    break;
                case Enum.GUILD_MEM_GRD.ELITE:
                    gradeText += Global.Manager.UI.Util.UIText(eTEXTID.UI_GUILD_020);
                    break;
                case Enum.GUILD_MEM_GRD.NORMAL:
                    gradeText += Global.Manager.UI.Util.UIText(eTEXTID.UI_GUILD_021);
                    break;
            }
            return gradeText;
        }

        public Unit GetUnitByWeapon(int weaponIdx)
        {
            // The Arms table check only confirms that the weapon exists; the Unit indexer below
            // still throws when the derived character is not in the dictionary.
            if (!Singleton<Manager>.Inst.Reader.Arms.ContainsKey(weaponIdx))
                return null;

            string weaponIdxText = weaponIdx.ToString();
            // Drops the last three digits of the weapon index and adds 1000. For example, weapon
            // 12005 gives "12", so character 1012.
            int charIdx = 1000 + Convert.ToInt32(weaponIdxText.Substring(0, weaponIdxText.Length - 3));
            return Global.Manager.UI.Data.Unit[charIdx];
        }

        /// <summary>
        /// 프로필 캐릭터 이미지. 코스튬이 있다면 그걸 리턴
        /// </summary>
        /// <param name="charIdx"></param>
        /// <returns></returns>
        public string GetCharcterIcon(int charIdx, bool isCloseIcon = false)
        {
            string iconName = string.Empty;
            if (!Global.Manager.UI.Data.Unit.ContainsKey(charIdx))
                return string.Empty;

            Unit unit = Global.Manager.UI.Data.Unit[charIdx];
            // Without Base there is no costume information, so the description's plain or close
            // icon is used.
            if (unit.Base == null)
            {
                if (!isCloseIcon)
                    iconName = unit.Desc.CharacterIcon;
                else
                    iconName = unit.Desc.CharacterIcon_Close;

                return iconName;
            }

            if (unit.Base.Costume == 0)
            {
                if (!isCloseIcon)
                    iconName = unit.Desc.CharacterIcon;
                else
                    iconName = unit.Desc.CharacterIcon_Close;
            }
            else
            {
                // Costume 0 means none; any other id is read from the Costume table, and that
                // indexer throws if the id is missing.
                CCostume costume = Singleton<Manager>.Inst.Reader.Costume[unit.Base.Costume];

                if (!isCloseIcon)
                    iconName = costume.CharacterIcon;
                else
                    iconName = costume.CharacterIconClose;
            }

            return iconName;
        }

        /// <summary>
        /// Reads the Character table directly and ignores costumes and Unit data. An index that is
        /// not in the table returns an empty string.
        /// </summary>
        public string GetCharacterIconOnly(int charIdx, bool isCloseIcon = false)
        {
            string iconName = string.Empty;
            if (!Singleton<Manager>.Inst.Reader.Character.ContainsKey(charIdx))
                return iconName;

            if (!isCloseIcon)
                iconName = Singleton<Manager>.Inst.Reader.Character[charIdx].CharacterIcon;
            else
                iconName = Singleton<Manager>.Inst.Reader.Character[charIdx].CharacterIconClose;

            return iconName;
        }

        public string GetCharacterBigImage(int charIdx)
        {
            if (!Singleton<Manager>.Inst.Reader.Character.ContainsKey(charIdx))
                return string.Empty;

            return Singleton<Manager>.Inst.Reader.Character[charIdx].SaleImg;
        }

        /// <summary>
        /// Scans the StageRanking rows in dictionary enumeration order and returns the icon of the
        /// first row whose inclusive RankMin to RankMax range contains rank. If a row covers 1 to
        /// 3, rank 2 gets its icon. Overlapping ranges resolve to whichever row comes first, and no
        /// match returns an empty string.
        /// </summary>
        public string GetStageRankMedalIconName(int rank)
        {
            var iter = Singleton<Manager>.Inst.Reader.StageRanking.GetEnumerator();
            while (iter.MoveNext())
            {
                CStageRanking chk = iter.Current.Value;

                if (chk.RankMin <= rank && rank <= chk.RankMax)
                    return chk.RankIcon;
            }

            return string.Empty;
        }

        /// <summary>
        /// Splits a weapon's passives into two lists, creating either list when it is null; ref
        /// hands the new list back to the caller. The lists are not cleared, so passing filled
        /// lists appends to them. Every entry is a pooled object from Global.Pool.Stats.
        /// </summary>
        public void SeparateHolyStat(int weaponIdx, ref StatsList haveList, ref StatsList levelList)
        {
            if (haveList == null)
                haveList = new StatsList();

            if (levelList == null)
                levelList = new StatsList();

            if (Global.Manager.UI.Data.Weapon.items.ContainsKey(weaponIdx))
            {
                // Reforge passives go into haveList first, and Init gets each one's 1-based
                // position; table passives added below get 0.
                List<int> passiveIndex = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.GetReforgePassiveIndices();
                for (int i = 0; i < passiveIndex.Count; ++i)
                {
                    CArmsPassive passive = Singleton<Manager>.Inst.Reader.ArmsPassive[passiveIndex[i]];
                    var app = Global.Pool.Stats.GetObject();
                    app.Init(passive, i + 1);
                    haveList.Add(app);
                }
            }

            bool isReforge = false;

            if (Global.Manager.UI.Data.Weapon.items.ContainsKey(weaponIdx))
            {
                isReforge = Global.Manager.UI.Data.Weapon.items[weaponIdx].Base.ReforgeCount >= 1;
            }

            // This indexer sits outside the items check, so it runs even when the player does not
            // own the weapon.
            ArmsPassiveList passiveList = Singleton<Manager>.Inst.GenData.ArmsPassive[weaponIdx];
            for (int i = 0; i < passiveList.Count; ++i)
            {
                // Passives that open above level 1 go into levelList, and are marked with
                // ReforgeOpenLevel once the weapon has been reforged at least once. Passives that
                // open at level 1 or below count as already held.
                if (passiveList[i].OpenLevel > 1)
                {
                    var app = Global.Pool.Stats.GetObject();
                    app.Init(passiveList[i], 0);

                    if (isReforge)
                        app.ReforgeOpenLevel();

                    levelList.Add(app);
                }
                else
                {
                    var app = Global.Pool.Stats.GetObject();
                    app.Init(passiveList[i], 0);
                    haveList.Add(app);
                }
            }
        }

        /// <summary>
        /// Returns true only when three things hold: the party level has reached the
        /// Transcendence_Need_Lv constant, the stored transcendence date is not on today's calendar
        /// day, and the transCount total over grades 1 to 5 at the current trans grade differs from
        /// the total weapon count. For example, with a threshold of 50, level 49 returns false
        /// straight away.
        /// </summary>
        public bool CheckWeaponTransAlarm()
        {
            int level = Global.Data.User.PartyLv;
            int transLevel = (int)Singleton<Manager>.Inst.Reader.CONST["Transcendence_Need_Lv"].Value;
            if (level < transLevel)
                return false;

            DateTime now = Global.Utils.ToLocalTime();
            DateTime trans = Global.Utils.ToLocalTime(Global.Data.User.Transcendence.date);

            // Compares calendar year, month and day only, so a date from late yesterday still
            // counts as a different day.
            if (now.Year == trans.Year && now.Month == trans.Month && now.Day == trans.Day)
                return false;
            
            int totalCount = 0;
            int currentCount = 0;

            totalCount = Global.Manager.UI.Data.Weapon.GetWeaponTotalCount();

            int transGrade = Global.Manager.UI.Data.GetTransNum();
            for (int i = 1; i <= 5; i++)
            {
                currentCount += Global.Manager.UI.Data.Weapon.transCount.GetCount(i, transGrade);
            }

            if (totalCount == currentCount)
                return false;

            return true;
        }

        /// <summary>
        /// Maps an asset type to its sprite name, and unmapped types return an empty string. Some
        /// names differ from GetRewardIconName for the same kind of item: diamonds are
        /// "icon_dia_01" here and "icon_dia_02" there.
        /// </summary>
        public string GetAssetTypeIconName(Enum.ASSET assetType)
        {
            switch (assetType)
            {
                case Enum.ASSET.DIAMOND:
                    return "icon_dia_01";
                case Enum.ASSET.GOLD:
                    return "icon_gold_01";
                case Enum.ASSET.KARMA:
                    return "icon_spirit_01";
                case Enum.ASSET.PVP_COIN:
                    return "icon_pcoin02";
                case Enum.ASSET.RAID_POINT:
                    return "icon_Rcoin02";
                case Enum.ASSET.GUILD_GOLD:
                    return "icon_guildgold_01";
                case Enum.ASSET.DUNGEON_KEY:
                    return "icon_key01";
                case Enum.ASSET.DUNGEON_GOLD_KEY:
                    return "icon_key02";
                case Enum.ASSET.GOODNIGHT_TICKET:
                    return "icon_ticket_gn01";
                case Enum.ASSET.WEAPON_TRANS_TICKET:
                    return "icon_ticket_cw01";
                case Enum.ASSET.REBORN_TICKET:
                    return "icon_ticket_cb01";
                case Enum.ASSET.STONE:
                    return "icon_wup_01";
                case Enum.ASSET.PET_FOOD:
                    return "icon_pet_food_01";
                case Enum.ASSET.PET_EGG_POTION:
                    return "icon_upgrade_drug";
                case Enum.ASSET.FUEL:        // 기믹용 연료
                    return "icon_fuel";
                case Enum.ASSET.MAGIC_STONE:
                    return "icon_wwake_01";
                case Enum.ASSET.HOLY_STONE:
                    return "icon_holy_stone_01";
                case Enum.ASSET.MINE_TICKET:
                    return "icon_ticket_enter01";
                case Enum.ASSET.MINE_REVIVAL:
                    return "icon_ticket_revival01";
                case Enum.ASSET.DRAGON_FOOD:
                    return "icon_runfuel";
                case Enum.ASSET.TIME_STONE:
                    return "icon_weapon_rework_01";
                case Enum.ASSET.GIFT_POINT:                     // 받은 선물
                    return "icon_guildbonus_01";
                case Enum.ASSET.WEAPON_TRANS_CHANCE_TICKET:     // 무기초월 확률업 티켓
                    return "icon_ticket_wf01";
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps a reward type to a sprite name. For ARMS, a positive weapon_grade picks the grade
        /// icon directly; otherwise Weapon.Refreash is called with reward.value before items is
        /// read at that index to get the grade. PET and unmapped types return an empty string, and
        /// ARMS_BOX reads its sprite from the generated table.
        /// </summary>
        public string GetRewardIconName(Net.RewardItem reward, int weapon_grade = 0)
        {
            string iconName = string.Empty;

            switch ((Enum.REWARD_TYPE)reward.type)
            {
                case Enum.REWARD_TYPE.STONE:
                    iconName = "icon_wup_02";
                    break;
                case Enum.REWARD_TYPE.DIAMOND:
                    iconName = "icon_dia_02";
                    break;
                case Enum.REWARD_TYPE.GOLD:
                    iconName = "icon_gold_01";
                    break;
                case Enum.REWARD_TYPE.PVP_TICKET:
                    iconName = "icon_pvp01";
                    break;
                case Enum.REWARD_TYPE.PVP_COIN:
                    iconName = "icon_pcoin01";
                    break;
                case Enum.REWARD_TYPE.DUNGEON_TICKET:
                    iconName = "icon_key01";
                    break;
                case Enum.REWARD_TYPE.DUNGEON_GOLD_KEY:
                    iconName = "icon_key02";
                    break;
                case Enum.REWARD_TYPE.RAID_POINT:
                    iconName = "icon_Rcoin01";
                    break;
                case Enum.REWARD_TYPE.ARMS:
                    if (weapon_grade > 0)
                        iconName = WeaponUtil.GetGradeIconName(weapon_grade);
                    else
                    {
                        Global.Manager.UI.Data.Weapon.Refreash(reward.value);
                        WeaponItem weapon = Global.Manager.UI.Data.Weapon.items[reward.value];
                        iconName = WeaponUtil.GetGradeIconName(weapon.GetGrade());
                    }
                    break;
                case Enum.REWARD_TYPE.GOODNIGHT_TICKET:
                    iconName = "icon_ticket_gn01";
                    break;
                case Enum.REWARD_TYPE.WEAPON_TRANS_TICKET:
                    iconName = "icon_ticket_cw01";
                    break;
                case Enum.REWARD_TYPE.REBORN_TICKET:
                    iconName = "icon_ticket_cb01";
                    break;
                case Enum.REWARD_TYPE.FUEL:     // 기믹용 연료
                    iconName = "icon_fuel";
                    break;
                case Enum.REWARD_TYPE.PET_FOOD_COMMON:  // 펫양성소 음식 - 기본
                    iconName = "icon_pet_foods_01";
                    break;
                case Enum.REWARD_TYPE.CHANGE_DRUG:      // 펫 재배치비
                    iconName = "icon_change_drug";
                    break;
                case Enum.REWARD_TYPE.PET_EGG:          // 펫 알
                    iconName = "icon_pet_egg_bronze";
                    break;
                case Enum.REWARD_TYPE.PET_EGG_SILVER:          // 펫 알
                    iconName = "icon_pet_egg_silver";
                    break;
                case Enum.REWARD_TYPE.PET_EGG_GOLD:          // 펫 알
                    iconName = "icon_pet_egg_gold";
                    break;
                case Enum.REWARD_TYPE.PET:
                    break;
                case Enum.REWARD_TYPE.PET_EGG_POTION:
                    iconName = "icon_upgrade_drug";
                    break;
                case Enum.REWARD_TYPE.ARMS_BOX:
                    iconName = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[reward.value].IconSprite;
                    break;
                case Enum.REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
                    iconName = "icon_goods_19";
                    break;
                case Enum.REWARD_TYPE.MAGIC_STONE:
                    iconName = "icon_wwake_01";
                    break;
                case Enum.REWARD_TYPE.HOLY_STONE:
                    iconName = "icon_holy_stone_01";
                    break;
                case Enum.REWARD_TYPE.MINE_TICKET:
                    iconName = "icon_ticket_enter01";
                    break;
                case Enum.REWARD_TYPE.MINE_REVIVAL:
                    iconName = "icon_ticket_revival01";
                    break;
                case Enum.REWARD_TYPE.DRAGON_FOOD:
                    iconName = "icon_runfuel";
                    break;
                case Enum.REWARD_TYPE.TIME_STONE:
                    iconName = "icon_weapon_rework_01";
                    break;
                case Enum.REWARD_TYPE.GIFT_POINT:               // 받은 선물
                    iconName = "icon_guildbonus_01";
                    break;
                case Enum.REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:     // 무기초월 확률업 티켓
                    iconName = "icon_ticket_wf01";
                    break;
            }

            return iconName;
        }

        /// <summary>
        /// Starts with the literal "[-]", then the item name, then the count, either as " xN" on
        /// the same line or as "xN" on a new line when is_lines2 is set. For a name "Gold" and
        /// count 500 the result is "[-]Gold x500". RETURN_USER_KARMA always shows x1, whatever its
        /// count.
        /// </summary>
        public string GetRewardString(Net.RewardItem reward, int pet_idx = 0, bool is_lines2 = false)
        {
            StringBuilder s = StringBuilderManager.Add(StringBuilderManager.Str("[-]"), GetRewardItemNameText(reward, pet_idx));

            if (is_lines2)
            {
                StringBuilderManager.AddLine(s);
                if (reward.type == (int)Enum.REWARD_TYPE.RETURN_USER_KARMA)
                    StringBuilderManager.Add(s, "x1");
                else
                    StringBuilderManager.Add(StringBuilderManager.Add(s, "x"), reward.count.ToString());
            }
            else
            {
                if (reward.type == (int)Enum.REWARD_TYPE.RETURN_USER_KARMA)
                    StringBuilderManager.Add(s, " x1");
                else
                    StringBuilderManager.Add(StringBuilderManager.Add(s, " x"), reward.count.ToString());
            }
            return StringBuilderManager.GetStr(s);
        }

      /// <summary>
      /// Returns a display name for a reward; unmapped types return an empty string. ARMS_BOX and
      /// PET check their tables first and leave the name empty on a miss, but COSTUME and ARMS
      /// index their tables directly, and pet_idx is read only for PET.
      /// </summary>
      public  string GetRewardItemNameText(Net.RewardItem r, int pet_idx = 0)
        {
            string itemName = string.Empty;
            switch ((Enum.REWARD_TYPE)r.type)
            {
                case Enum.REWARD_TYPE.ARMS:
                    {
                        StringBuilder gradeColor = StringBuilderManager.Str(string.Empty);

                        Global.Manager.UI.Data.Weapon.Refreash(r.value);
                        WeaponItem item = Global.Manager.UI.Data.Weapon.items[r.value];
                        string gradeTextID = string.Empty;
                        // Grade 1 gets only a name and no colour tag; grades 2 to 7 each prepend
                        // their colour tag before the bracketed grade name.
                        switch (item.GetGrade())
                        {
                            case 1: gradeTextID = "UI_ArmGradeName_001"; break;
                            case 2: StringBuilderManager.Add(gradeColor, "[00FF0CFF]"); gradeTextID = "UI_ArmGradeName_002"; break;
                            case 3: StringBuilderManager.Add(gradeColor, "[00DFFFFF]"); gradeTextID = "UI_ArmGradeName_003"; break;
                            case 4: StringBuilderManager.Add(gradeColor, "[FF7FF6FF]"); gradeTextID = "UI_ArmGradeName_004"; break;
                            case 5: StringBuilderManager.Add(gradeColor, "[FF361FFF]"); gradeTextID = "UI_ArmGradeName_005"; break;
                            case 6: StringBuilderManager.Add(gradeColor, "[FFA96AFF]"); gradeTextID = "UI_ArmGradeName_006"; break;
                            case 7: StringBuilderManager.Add(gradeColor, "[FFE400FF]"); gradeTextID = "UI_ArmGradeName_007"; break;
                        }
                        // Puts the pieces together as colour tag, then the localized grade name in
                        // square brackets, then the weapon name from the Arms table.
                        itemName = StringBuilderManager.GetStr(
                                StringBuilderManager.Add(
                                    StringBuilderManager.Add(gradeColor,
                                        string.Format("[{0}]", Singleton<Manager>.Inst.Reader.UIText[gradeTextID].Text)),
                                        Singleton<Manager>.Inst.Reader.Arms[item.Base.Idx].Name));
                    }
                    break;
                case Enum.REWARD_TYPE.ARMS_BOX:
                    if (Singleton<Manager>.Inst.GenData.ArmsBoxDesc.ContainsKey(r.value))
                        itemName = Singleton<Manager>.Inst.GenData.ArmsBoxDesc[r.value].Name;
                    break;
                case Enum.REWARD_TYPE.STONE:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_056);
                    break;
                case Enum.REWARD_TYPE.DIAMOND:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_057);
                    break;
                case Enum.REWARD_TYPE.GOLD:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_043);
                    break;
                case Enum.REWARD_TYPE.PVP_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_182);
                    break;
                case Enum.REWARD_TYPE.PVP_COIN:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_181);
                    break;
                case Enum.REWARD_TYPE.DUNGEON_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_078);
                    break;
                case Enum.REWARD_TYPE.DUNGEON_GOLD_KEY:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_GOLDDUNGEON_KEY);
                    break;
                case Enum.REWARD_TYPE.RAID_POINT:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_222);
                    break;
                case Enum.REWARD_TYPE.COSTUME:
                    itemName = Singleton<Manager>.Inst.Reader.Costume[r.value].Name;
                    break;
                case Enum.REWARD_TYPE.GOODNIGHT_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_234);
                    break;
                case Enum.REWARD_TYPE.WEAPON_TRANS_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_236);
                    break;
                case Enum.REWARD_TYPE.REBORN_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_281);
                    break;
                case Enum.REWARD_TYPE.FUEL:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Fuel);
                    break;
                case Enum.REWARD_TYPE.PET_FOOD_COMMON:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Pet_Food);
                    break;
                case Enum.REWARD_TYPE.CHANGE_DRUG:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Change_Drug_Name);
                    break;
                case Enum.REWARD_TYPE.PET_EGG:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Pet_Egg_Bronze);
                    break;
                case Enum.REWARD_TYPE.PET_EGG_SILVER:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Pet_Egg_Silver);
                    break;
                case Enum.REWARD_TYPE.PET_EGG_GOLD:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.Pet_Egg_Gold);
                    break;
                case Enum.REWARD_TYPE.PET:
                    if (Singleton<Manager>.Inst.Reader.Pets.ContainsKey(pet_idx))
                        itemName = Singleton<Manager>.Inst.Reader.Pets[pet_idx].Name;
                    break;
                case Enum.REWARD_TYPE.PET_EGG_POTION:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_Egg_Potion_Name);
                    break;
                case Enum.REWARD_TYPE.REBORN_KARMA_X10_BUFF_ITEM:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_Event_43);
                    break;
                case Enum.REWARD_TYPE.RETURN_USER_KARMA:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ETC_015);
                    break;
                case Enum.REWARD_TYPE.MAGIC_STONE:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.MagicStone_Name);
                    break;
                case Enum.REWARD_TYPE.HOLY_STONE:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.HolyStone_Name_01);
                    break;
                case Enum.REWARD_TYPE.MINE_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_DefMod_050);
                    break;
                case Enum.REWARD_TYPE.MINE_REVIVAL:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_DefMod_051);
                    break;
                case Enum.REWARD_TYPE.DRAGON_FOOD:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_DefMod_052);
                    break;
                case Enum.REWARD_TYPE.TIME_STONE:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_DefMod_053);
                    break;
                case Enum.REWARD_TYPE.GIFT_POINT:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_GUILD_PRESENT_016);
                    break;
                case Enum.REWARD_TYPE.WEAPON_TRANS_CHANCE_TICKET:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_ADD_TRANS_TICKET_001);
                    break;
                case Enum.REWARD_TYPE.SHOP_BUFF:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.ArmsBoxDesc_30002_Desc1_2);
                    break;
                case Enum.REWARD_TYPE.ALPHABET_COLLECTIBLE:
                    itemName = Global.Manager.UI.Util.UIText(eTEXTID.UI_APB_RANDOMALPHABET);
                    break;
            }

            return itemName;
        }

        /// <summary>
        /// 상품 구매 기한이 내에 있는지 체크
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckSalePeriod(CBilling item)
        {
            // A VALUE_PACK purchase record makes the product available straight away and skips
            // every period and count check.
            bool bIsHaveIAPHistory = Global.Manager.UI.Data.IAPInfo.ContainsKey(item.ProductID);
            if (bIsHaveIAPHistory)
            {
                Net.IAP hist = Global.Manager.UI.Data.IAPInfo[item.ProductID];
                if (hist.State == (int)Enum.IAP_TYPE.VALUE_PACK)
                    return true;
            }

            // 판매 기간
            switch (item.Saleperiod)
            {
                // A Saleperiod of 0 is never on sale; values other than 0, 1 and 2 fall through
                // and return true.
                case 0:
                    return false;
                case 1: // 회차제한
                    int buyedCountInPeriod = Global.Data.User.GetIAPLimit(item.ConditionGroup);
                    // Rejects the purchase when the group's purchase count plus this product's
                    // count would exceed the limit. With a limit of 3 and a count of 1, 2 previous
                    // purchases pass (3 < 3 is false), while 3 purchases fail (3 < 4).
                    if (item.ConditionLimit < (buyedCountInPeriod + item.ConditionCount))
                    {
                        return false;
                    }
                    break;
                case 2: // 기간제한
                    // The window strings are parsed with Convert.ToDateTime under the current
                    // culture and compared with the value of Global.Utils.ToLocalTime(); an empty
                    // start or end closes the sale.
                    if (item.SaleStart.Length == 0 || item.SaleEnd.Length == 0)
                        return false;

                    int start = DateTime.Compare(Convert.ToDateTime(item.SaleStart), Global.Utils.ToLocalTime());
                    int end = DateTime.Compare(Convert.ToDateTime(item.SaleEnd), Global.Utils.ToLocalTime());

                    // start > 0 means the window has not opened yet, and end < 0 means it has
                    // already closed.
                    if (start > 0 || end < 0)
                        return false;

                    int buyedCountInTime = Global.Data.User.GetIAPLimit(item.ConditionGroup);
                    if (item.ConditionLimit < (buyedCountInTime + item.ConditionCount))
                    {
                        return false;
                    }

                    break;
            }
            return true;
        }

        /// <summary>
        /// 상품 판매 조건을 만족하는지 체크
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckSaleCondition(CBilling item)
        {
            // 보유 캐릭터 비판매
            if (item.ConditionNoneChar != 0 && Global.Manager.UI.Data.Unit.ContainsKey(item.ConditionNoneChar) && Global.Manager.UI.Data.Unit[item.ConditionNoneChar].isHave)
                return false;

            // 보유 캐릭터 필수
            if (item.ConditionChar != 0 && Global.Manager.UI.Data.Unit.ContainsKey(item.ConditionChar) && !Global.Manager.UI.Data.Unit[item.ConditionChar].isHave)
                return false;

            // 코스튬 보유 비판매
            if (item.ConditionNonCostume != 0 && Global.Manager.UI.Data.IsHaveGroupCostume(item.ConditionNonCostume))
                return false;

            // 계정 레벨 최소
            if (item.ConditionAccLvMin != 0 && Global.Data.User.PartyLv < item.ConditionAccLvMin)
                return false;

            // 계정 레벨 최대
            if (item.ConditionAccLvMax != 0 && Global.Data.User.PartyLv > item.ConditionAccLvMax)
                return false;

            // 판매 조건 환생 횟수
            if (item.ConditionReborn != 0 && Global.Data.User.ScenarioReborn.count < item.ConditionReborn)
                return false;

            // 판매 조건 스테이지 단
            if (item.ConditionStage != 0)
            {
                // Every earlier check has passed by this point. Each condition field uses 0 to
                // mean no restriction, and a character index that is missing from Unit blocks
                // neither the owned-character nor the required-character check. The stage check
                // comes last and decides the result alone.
                if (Global.Data.User.ScenarioMaxLv < item.ConditionStage)
                    return false;
                else
                    return true;
            }
            return true;
        }

        /// <summary>
        /// 선행판매 => 없을경우 다음특가판매
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckPrecedBuy(CBilling item)
        {
            //선행특가판매가 없을때
            if (item.SeriesCondition < 1)
                return true;

            // Counts the entries in the series that are currently in their sale period and still
            // purchasable by history. If none are, it returns true, and an empty series therefore
            // also returns true. Otherwise it returns true only when series[0] fails its sale
            // conditions. For example, if two entries are still open and series[0] meets its
            // conditions, the result is false.
            BillingSeries series = Singleton<Manager>.Inst.GenData.BillingSeries[item.SeriesCondition];
            int cnt = 0;

            for (int i = 0, max = series.Count; i < max; ++i)
            {
                // Goes through Global.Manager.UI.Util instead of this instance, while
                // CheckHistoryBuy and CheckSaleCondition below are called on this object.
                if (Global.Manager.UI.Util.CheckSalePeriod(series[i]) == false)
                    continue;

                if (CheckHistoryBuy(series[i]))
                    cnt++;
            }

            //선행특가 모두 구매 했을때
            if (cnt == 0)
                return true;

            //선행특가 구매 조건이 되지 않음
            if (!CheckSaleCondition(series[0]))
                return true;

            return false;
        }

        /// <summary>
        /// 구매 이력을 고려한 판매 가능 판단
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckHistoryBuy(CBilling item)
        {
            // With no purchase record the product is available. A VALUE_PACK record also passes.
            // Otherwise only a positive ConditionGroup applies the same limit rule as
            // CheckSalePeriod, and group 0 with history returns true.
            bool bIsHaveIAPHistory = Global.Manager.UI.Data.IAPInfo.ContainsKey(item.ProductID);
            if (!bIsHaveIAPHistory)
                return true;

            Net.IAP hist = Global.Manager.UI.Data.IAPInfo[item.ProductID];
            if (hist.State == (int)Enum.IAP_TYPE.VALUE_PACK)
                return true;

            if (item.ConditionGroup > 0)
            {
                int buyedCountInPeriod = Global.Data.User.GetIAPLimit(item.ConditionGroup);
                if (item.ConditionLimit < buyedCountInPeriod + item.ConditionCount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 구매 이력을 고려한 유니온 판매 가능 판단
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckUnionBuy(CBilling item)
        {
            // Only UNION products check the series named by SeriesID; products that are never
            // bought are skipped. Within the loop, the first entry whose purchase has not expired
            // decides the result: true if that entry is this product, false otherwise. If no entry
            // is active, product 132 returns false and every other product returns true.
            if (item.SaleType == (int)Enum.IAP_TYPE.UNION)
            {
                BillingSeries series = Singleton<Manager>.Inst.GenData.BillingSeries[item.SeriesID];
                for (int i = 0, max = series.Count; i < max; ++i)
                {
                    if (!Global.Manager.UI.Data.IAPInfo.ContainsKey(series[i].ProductID))
                        continue;

                    DateTime expire = Global.Manager.UI.Data.IAPInfo[series[i].ProductID].Date;
                    CBilling old_series = Singleton<Manager>.Inst.Reader.Billing[series[i].ProductID];

                    //구매기록이 있을때
                    //무조건 첫번째 시리즈가 구성상품이어야함. 두번째 이후부터는 구성품 제외 필요
                    //0번 인덱스 시간 단축옵션. 시리즈 상품 구성중 골드피버일때만 체크함
                    if (item.ProductID == 132 && old_series.GoodsOption(1) == 0 && expire > Global.Utils.ToLocalTime())
                    {
                        //대상상품이 구매 기록이 있는지 검사함
                        if (Global.Manager.UI.Data.IAPInfo.ContainsKey(item.ProductID) && Global.Manager.UI.Data.IAPInfo[item.ProductID].Date > Global.Utils.ToLocalTime())
                        {
                            // The product is refused while its own purchase record has not
                            // expired.
                            return false;
                        }

                        DateTime now = Global.Utils.ToLocalTime();
                        // Subtracts the constant, converted from days to minutes, from the first
                        // goods option. For example, an option of 43200 with a constant of 7 gives
                        // 43200 - 10080 = 33120 minutes, and the method returns true only if the
                        // series purchase expires more than that far ahead.
                        float add_min = old_series.GoodsOption(0) - ((float)Singleton<Manager>.Inst.Reader.CONST["GoldFever_Upgrade_Time_Limit"].Value * 24 * 60);
                        if (add_min > 0 && expire > now.AddMinutes(add_min)) 
                        {
                            return true;
                        }
                    }

                    // This test runs for every purchased entry, including product 132 after its
                    // special branch did not return.
                    if (expire > Global.Utils.ToLocalTime())
                    {
                        //대상상품이 유니온 패캐지일때(Step==0)
                        if (item.ProductID == old_series.ProductID)
                        {
                            return true;
                        }

                        //유니온 패캐지가 아닐때(Step>0)
                        return false;
                    }
                }
            }

            if (item.ProductID == 132)
                return false;

            return true;
        }

        /// <summary>
        /// 한번이라도 구매한 아이템인지 체크.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool CheckBoughtItem(CBilling item)
        {
            if (CheckHistoryBuy(item))
                return true;

            return false;
        }
        
        /// <summary>값이 MINIMUM보다 작으면 0을 반환합니다.</summary>
        /// <param name="value">대상 값. MINIMUM보다 클 경우 이 값을 반환합니다.</param>
        /// <returns>값이 MINIMUM보다 크면 값, 작으면 0.</returns>
        public float ToZeroIfTooSmall(float value) { return 0.0001f <= Mathf.Abs(value) ? value : 0.0f; }
    }
}
