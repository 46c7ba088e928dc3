/*
 * Works out the current game speed multiplier from three sources checked in turn: a shop buff, an
 * unexpired period purchase and the time-stop skill. GetSpeed records which source set the speed
 * in type and, for timed sources, an end time in endDate. GetTime reads those fields to report the
 * seconds left. When GetTime finds the time has run out, it clears the skill state and calls
 * GetSpeed again, so the speed drops back to whatever source still applies.
 */
using System;

namespace App.UI
{
    public class GameSpeed
    {
        private int type;
        private int speed;
        private DateTime endDate = Global.Utils.ToLocalTime();
        private int isSkill;

        public bool diaBonus { get; set; } = false;

        public void SpeedSkillReset()
        {
            isSkill = 0;
            Global.Manager.Battle.Now.IsTimeSkill = false;
            // Called only for its effects on type, speed, endDate and diaBonus. The returned speed
            // is dropped.
            GetSpeed();
        }

        public int GetSpeed()
        {
            // 도박사(시간정지)
            if (isSkill.Equals(1))
            {
                // While the skill is active, speed stays at 5 and nothing else is rechecked until
                // isSkill is cleared by SpeedSkillReset or GetTime.
                return 5;
            }

            // 일반 배속
            speed = 1;
            diaBonus = false;
            double sec = Global.Data.User.ShopBuff[App.Enum.SHOP_BUFF.TIME_SCALE_UP];
            // The buff value, rounded to two decimals and turned into a string, is the GameSpeed
            // table key. A value with no matching row leaves speed at 1.
            var strNum = Math.Round(sec, 2).ToString();
            if (Core.Utils.Singleton<Table.Manager>.Inst.GenData.GameSpeed.ContainsKey(strNum))
            {
                type = 1;
                speed = Core.Utils.Singleton<Table.Manager>.Inst.GenData.GameSpeed[strNum].speed;
            }

            // 기간제 배속
            var itr = Core.Utils.Singleton<Table.Manager>.Inst.GenData.PeriodIap.GetEnumerator();
            var now = Global.Utils.ToLocalTime();
            while (itr.MoveNext())
            {
                var item = itr.Current.Value;
                if (!Global.Data.User.IAPHistory.ContainsKey(item.ProductID))
                    continue;
                var uitem = Global.Data.User.IAPHistory[item.ProductID];
                if (now >= uitem.Date)
                    continue;
                strNum = Math.Round(Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Game_Speed_2"].Value, 1).ToString();
                // A period purchase can only raise speed. When it sets or ties the current speed,
                // type becomes 2 and endDate follows that purchase's expiry date.
                if (speed < Core.Utils.Singleton<Table.Manager>.Inst.GenData.GameSpeed[strNum].speed)
                {
                    speed = Core.Utils.Singleton<Table.Manager>.Inst.GenData.GameSpeed[strNum].speed;
                    endDate = uitem.Date;
                }

                if (speed == Core.Utils.Singleton<Table.Manager>.Inst.GenData.GameSpeed[strNum].speed)
                {
                    type = 2;
                    endDate = uitem.Date;
                }

                // diaBonus reflects only the last unexpired period purchase visited.
                if(item.GoodsOption(1) > 0)
                {
                    diaBonus = true;
                }
                else
                {
                    diaBonus = false;
                }
            }

            // 스킬 배속(도박사)
            if (Global.Manager.Battle.Now.IsTimeSkill && isSkill.Equals(0))
            {
                type = 3;
                speed = 5;
                isSkill = 1;

                // Without unit 1015 the end time is now, so the next GetTime call finds no time
                // left and ends the skill.
                if (Global.Manager.UI.Data.Unit.ContainsKey(1015))
                {
                    endDate = Global.Utils.ToLocalTime().AddSeconds(Global.Manager.Battle.Now.GamblerTime(Global.Manager.UI.Data.Unit[1015].Base, true));
                }
                else
                {
                    endDate = Global.Utils.ToLocalTime().AddSeconds(0);
                }
            }

            return speed;
        }

        public float GetTime()
        {
            float sec = 0;
            switch (type)
            {
                case 1:
                    // Shop-buff speed takes its remaining time from BuffShop slot 12 when speed is
                    // 3 and from slot 11 otherwise. A null item leaves sec at 0.
                    if (speed == 3)
                    {
                        if (Global.Manager.UI.Data.BuffShop[12].BuffShopItem != null)
                            sec = Global.Manager.UI.Data.BuffShop[12].BuffShopItem.TTL;
                    }
                    else
                    {
                        if (Global.Manager.UI.Data.BuffShop[11].BuffShopItem != null)
                            sec = Global.Manager.UI.Data.BuffShop[11].BuffShopItem.TTL;
                    }
                    break;
                case 2:
                    sec = (float)(endDate - Global.Utils.ToLocalTime()).TotalSeconds;
                    
                    break;
                case 3:
                    sec = (float)(endDate - Global.Utils.ToLocalTime()).TotalSeconds;
                    break;
            }

            if (sec <= 0)
            {
                // 타이머가 끝나는 순간만
                if (Global.Manager.Battle.Now.IsTimeSkill)
                {
                    isSkill = 0;
                    Global.Manager.Battle.Now.IsTimeSkill = false;

                    if (Global.Manager.UI.Panel.IsActive(App.Enum.UI_PANEL.MAIN_PANEL))
                    {
                        MainPanel panel = (MainPanel)Global.Manager.UI.Panel.Control[App.Enum.UI_PANEL.MAIN_PANEL];
                        panel.SetGameSpdData();
                        panel.ProcessGameSpdTimer();
                    }
                }

                // Recomputes speed once the current source has expired, then reports 0 rather than
                // a negative time.
                GetSpeed();
                sec = 0;
            }

            return sec;
        }

        /// <summary>
        /// True if any purchase record in PURCHASE state has a ProuctId that is a PeriodIap key and
        /// an expiry date still ahead of now.
        /// </summary>
        public bool IsPeriodSpd()
        {
            var itr = Global.Data.User.IAPHistory.GetEnumerator();
            var now = Global.Utils.ToLocalTime();
            while (itr.MoveNext())
            {
                var item = itr.Current;
                if (item.Value.State != (int)App.Enum.IAP_RECEIPT.PURCHASE)
                    continue;
                if (!Core.Utils.Singleton<Table.Manager>.Inst.GenData.PeriodIap.ContainsKey(item.Value.ProuctId))
                    continue;
                if (now >= item.Value.Date)
                    continue;
                return true;
            }
            return false;
        }
    }
}
