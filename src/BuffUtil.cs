/*
 * Provides helpers for the x10 karma buff item. The remaining count is the user's
 * REBORN_KARMA_X10_BUFF_ITEM asset value; any positive count multiplies karma by ten, for example
 * 150 becomes 1500. The UI text formats the count into the "UI_Event_40" string, and a server
 * asset resets the count through SetCost, ignoring null.
 */
using App.Data;
using App.Enum;
using App.Game;
using App.Net;
using Core;
using Core.BigInt;
using Core.Utils;
using Table;
using UnityEngine;

public static class BuffUtil
{
    public static class KarmaX10
    {
        public static int RemainCount
        {
            get { return Global.Data.User.Assets[ASSET.REBORN_KARMA_X10_BUFF_ITEM].Value.IntValue(); }
        }
        
        public static string LocalizedTextOnApply
        {
            get
            {
                string format = Singleton<Table.Manager>.Inst.Reader.UIText["UI_Event_40"].Text;
                return string.Format(format, RemainCount);
            }
        }

        public static double GetAppliedKarma(double originalKarma)
        {
            if (0 < RemainCount)
                return originalKarma * 10.0;
            return originalKarma;
        }

        public static void ResetRemainCount(App.Net.Asset asset)
        {
            if (asset == null)
                return;

            Global.Data.User.Assets[ASSET.REBORN_KARMA_X10_BUFF_ITEM].SetCost(asset.value);
        }
    }
}
