/*
 * Drives one row of the buff shop list. Init takes a shop index and caches its table entry.
 * SetData then fills the title, icon, level and description, and chooses which button group to
 * show. Entries with BuyingCash 4 and Type 16 take a single goodnight button path; all other
 * entries get the buy, sold-out, cooldown or ad groups plus an event badge. Update keeps polling
 * after that: isTimer drives the countdown label, isAD blocks the ad button, and a nonzero
 * eventEndTime checks for event expiry. Taps go through BtnClick, and the isJob flag ignores
 * further taps until a purchase callback reaches Next.
 */
using App;
using App.Enum;
using App.UI;
using App.Game;
using Core.Utils;
using static Global;
using Table;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;
using System;
using System.Text.RegularExpressions;

/// <summary>
/// Component on each pooled list prefab; BuffShopList calls Init again whenever its wrap content
/// reuses the row for another entry.
/// </summary>
public class BuffShopItem : MonoBehaviour {
    /// <summary>
    /// Key into Global.Manager.UI.Data.BuffShop. Apart from info, the methods below look the entry
    /// up again by this index each time, so cooldown, level and price are read fresh.
    /// </summary>
    private int idx;
    private CShop info;

    /// <summary>
    /// Countdown label found under GORegenBtnGrp in SetBtn. RunTimer writes to it, so SetBtn has to
    /// run before isTimer can become true, which SetData's order ensures.
    /// </summary>
    private UILabel timer;

    private bool isTimer;
    private bool isAD;
    /// <summary>
    /// Set when an ad purchase starts and cleared in Next, so repeated taps while that request is
    /// pending do nothing.
    /// </summary>
    private bool isJob;

    private EFUIPartclePlay partclePlay;
    /// <summary>
    /// Children by node name, built once in Awake. Every string key used below must exist on the
    /// prefab, or the dictionary indexer throws.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Event end stamp set by SetEventIcon. Zero means no event; while it is nonzero, Update checks
    /// it every frame.
    /// </summary>
    private long eventEndTime;

    /// <summary>
    /// Init and SetData read nodes and partclePlay, so this must have run before them.
    /// </summary>
    public void Awake() {
        partclePlay = new EFUIPartclePlay(transform, "Effects/UI/eff_buff_open");
        nodes = Global.Manager.UI.Util.GetAllChild(transform);
    }

    /// <summary>
    /// Per-frame polling. The three checks are independent, so a row can run its countdown and its
    /// event check in the same frame.
    /// </summary>
    public void Update() {
        if(isTimer) {
            RunTimer();
        }
        if(isAD) {
            IsLoadedAd();
        }
        if (eventEndTime != 0) {
            ResetEventIcon();
        }
    }

    /// <summary>
    /// Clears the timer, ad and event state before SetData, so a reused row does not keep the
    /// previous entry's countdown or event badge.
    /// </summary>
    public void Init(int idx) {
        this.idx = idx;
        info = Global.Manager.UI.Data.BuffShop[idx].Info;
        isTimer = false;
        isAD = false;
        eventEndTime = 0;
        SetData();
    }

    public void SetData() {
        SetInfo();
        // BuyingCash 4 with Type 16 selects the goodnight layout, which only shows the not-buy
        // group. That path never calls SetEventIcon.
        if (info.BuyingCash == 4 && info.Type == 16) {
            SetGoodnightBtn();
        } else {
            SetBtn();
            SetBtnActive();
            SetEventIcon();
        }      
    }

    private void SetInfo() {
        UILabel title = nodes["LBTitle"].Label;
        UISprite buffIcon = nodes["SPBuffIcon"].Sprite;
        UISprite arrow = nodes["SPArrowIcon"].Sprite;
        UILabel level = nodes["LBLvlInfo"].Label;
        UILabel desc = nodes["LBBuffDesc"].Label;

        title.text = info.Name;

        App.Net.Shop shop = Global.Manager.UI.Data.BuffShop[idx].BuffShopItem;
        int price = Global.Manager.UI.Data.BuffShop[idx].GetPrice();
        int infoLevle = 0;

        buffIcon.spriteName = info.IconName;

        // An empty arrow colour hides the arrow and centres the icon; otherwise the icon shifts to
        // (-20, 5) to make room for the arrow.
        if (info.Iconarrowcolor != string.Empty) {
            arrow.gameObject.SetActive(true);
            arrow.color = Global.Manager.UI.Util.ConvertColor(info.Iconarrowcolor);
            // The arrow is rotated about z by 0 or 180 degrees; 180 gives a half-turn about z.
            float angle = info.Iconarrowdirection == 1 ? 0 : 180;
            arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
            buffIcon.transform.localPosition = new Vector3(-20, 5, 0);
        } else {
            arrow.gameObject.SetActive(false);
            buffIcon.transform.localPosition = new Vector3(0, 0, 0);
        }

        // infoLevle stays 0 when there is no shop record for this index.
        if (shop != null) {
            if (price != -1) {
                infoLevle = shop.Level;
            } else {
                infoLevle = shop.Level;
            }
        }

        level.text = GetInfoLevelStr(infoLevle);
        desc.text = info.Description;

        // If any formatting step below throws, the exception is swallowed and the raw description
        // assigned just above stays on screen.
        try {
            // The formulas treat level 0 as level 1, so a buff that has not been bought previews
            // its first-level values.
            int tempLevel = infoLevle > 0 ? infoLevle : 1;

            if (info.ID == 3) { // 자원 채집 스킬
                // Fills slots {0} and {1}: the base gain RewardInit + (L-1)*RewardInc(0) and the
                // boosted gain Rewardpar(0) + (L-1)*Rewardpar(1), each rounded to one decimal. For
                // example, at level 3 with Rewardpar(0)=10 and Rewardpar(1)=2, the boosted gain is
                // 10 + 2*2 = 14.
                float effectGain = info.Rewardpar(0) + (tempLevel - 1) * info.Rewardpar(1);
                float defaultGain = info.RewardInit + (tempLevel - 1) * info.RewardInc(0);

                string tempDescription = string.Format(info.Description, Math.Round(defaultGain, 1), Math.Round(effectGain, 1));
                desc.text = tempDescription;
            } else {
                // Other buffs look for brace placeholders; a description without any is shown
                // unchanged.
                MatchCollection matchCollection = Regex.Matches(info.Description, @"{([^}]*)}");
                if (matchCollection.Count > 0) {
                    string temp = info.Description;
                    float end = 0.0f;

                    SHOP_BUFF eType = (SHOP_BUFF)info.Type;
                    switch(eType)
                    {
                        // end grows with the full level and is capped at Rewardpar(2). With
                        // Rewardpar(0)=5, Rewardpar(1)=2 and level 10, 5 + 20 = 25 is clamped to a
                        // cap of 20. The text passes through ToRichTextFmt, then string.Format
                        // inserts the GetShopBuffValue result with thousands separators, then
                        // ToRichTextFmt runs again.
                        case SHOP_BUFF.DANCE_RATE_UP:
                            double value = GameStats.GetShopBuffValue(tempLevel, info);
                            end = info.Rewardpar(0) + info.Rewardpar(1) * tempLevel;
                            if (end > info.Rewardpar(2))
                                end = info.Rewardpar(2);
                            temp = Global.Utils.ToRichTextFmt(matchCollection, temp, end);
                            temp = string.Format(temp, value.ToString("n0"));
                            desc.text = Global.Utils.ToRichTextFmt(matchCollection, temp, end);
                            break;
                        default:
                            // Other types put the GetShopBuffValue result at the effective level
                            // straight into the rich-text placeholders.
                            end = (float)GameStats.GetShopBuffValue(tempLevel, info);
                            desc.text = Global.Utils.ToRichTextFmt(matchCollection, temp, end);
                            break;
                    }

                } else {
                    desc.text = info.Description;
                }
            }
        } catch(Exception) {

        }
    }

    /// <summary>
    /// Picks the label under the title by buff type. ADD_GOLD and PEACOCK_DANCE_COOLTIME_DOWN show
    /// nothing, and INSTANT_GOLD shows the current stage gold gain times ShopPar. The two discount
    /// upgrades show the UI_ETC_106 text unless a cooldown is running. All other types show the
    /// level text and number, or UI_ETC_106 at level 0.
    /// </summary>
    private string GetInfoLevelStr(int level) {
        string levelStr = string.Empty;

        switch(info.Type) {
            case (int)SHOP_BUFF.ADD_GOLD: {
                    break;
                }
            case (int)SHOP_BUFF.INSTANT_GOLD: {
                    levelStr = (Global.Manager.Battle.Now.StageGainGolds() * info.ShopPar).ToDisplay();
                }
                break;
            case (int)SHOP_BUFF.PEACOCK_DANCE_COOLTIME_DOWN: {
                    levelStr = string.Empty;
                    break;
                }
            case (int)SHOP_BUFF.DISCOUNT_RANDOM_UPGRADE: {
                    BuffShop item = Global.Manager.UI.Data.BuffShop[idx];
                    if (item != null && info.Cooltime > 0 && item.CoolTime() > 0) {
                        levelStr = string.Empty;
                    } else {
                        CUIText txt = Table.Manager.Inst.Reader.UIText["UI_ETC_106"];
                        levelStr = txt.Text;
                    }
                    break;
                }
            case (int)SHOP_BUFF.DISCOUNT_RANDOM_UPGRADE_TWO: {
                    BuffShop item = Global.Manager.UI.Data.BuffShop[idx];
                    if (item != null && info.Cooltime > 0 && item.CoolTime() > 0) {
                        levelStr = string.Empty;
                    } else {
                        CUIText txt = Table.Manager.Inst.Reader.UIText["UI_ETC_106"];
                        levelStr = txt.Text;
                    }
                    break;
                }
            default: {
                    if (level > 0) {
                        levelStr = Table.Manager.Inst.Reader.UIText["UI_Character_004"].Text + " " + level;
                    } else {
                        levelStr = Table.Manager.Inst.Reader.UIText["UI_ETC_106"].Text;
                    }
                    break;
                }
        }
        return levelStr;
    }

    private void SetBtn() {
        Transform regenGrp = nodes["GORegenBtnGrp"].transform;

        App.Net.Shop shop = Global.Manager.UI.Data.BuffShop[idx].BuffShopItem;
        int price = Global.Manager.UI.Data.BuffShop[idx].GetPrice();

        // Max level needs a shop record and a nonzero MaxLevel, so MaxLevel 0 means no cap. At max
        // level the cost shows "-" and the sold-out title uses the UI_ETC_048 text.
        bool isMaxLv = (shop != null && shop.Level >= info.MaxLevel && info.MaxLevel != 0) ? true : false  ;

        string cost = isMaxLv ? "-" : price.ToString("n0");
        string gen = (isMaxLv == true) ? Table.Manager.Inst.Reader.UIText["UI_ETC_048"].Text : Table.Manager.Inst.Reader.UIText["UI_Shop_008"].Text;

        UILabel saleBtn = nodes["LBSaleTitle"].Label;
        UILabel saleCost = nodes["LBSaleCost"].Label;
        UILabel soldoutBtn = nodes["LBSolodOutTitle"].Label;
        UILabel soldoutCost = nodes["LBSoldOutCost"].Label;
        UILabel resetBtn = nodes["LBRegeonTitle"].Label;
        UILabel cooltimeBtn = nodes["LBADTitle"].Label;
        
        saleBtn.text = Table.Manager.Inst.Reader.UIText["UI_ArmShop_004"].Text;
        saleCost.text = cost;
        soldoutBtn.text = gen;
        soldoutCost.text = cost;
        resetBtn.text = Table.Manager.Inst.Reader.UIText["UI_Shop_007"].Text;
        timer = regenGrp.Find("Time").GetComponent<UILabel>();
        cooltimeBtn.text = Table.Manager.Inst.Reader.UIText["UI_ETC_047"].Text;

        // All three groups share BtnClick, which tells them apart by GameObject name, so these
        // node names must match its switch cases.
        UIEventListener.Get(nodes["GOBuyBtnGrp"].GameObject).onClick = BtnClick;
        UIEventListener.Get(nodes["GOADBuyBtnGrp"].GameObject).onClick = BtnClick;
        UIEventListener.Get(nodes["GONotBuyBtnGrp"].GameObject).onClick = BtnClick;
    }

    /// <summary>
    /// Hides every group, then checks the cases in order and returns at the first one that applies:
    /// running cooldown, too little of the buying asset, the ad speed item during a period speed,
    /// cash items, the five-minute item, and finally the ad group. A later case never overrides an
    /// earlier return.
    /// </summary>
    private void SetBtnActive() {
        GameObject saleBtnGrp = nodes["GOOnSaleBtnGrp"].GameObject;
        GameObject soldoutBtnGrp = nodes["GOSoldOutBtnGrp"].GameObject;
        GameObject regenBtnGrp = nodes["GORegenBtnGrp"].GameObject;
        GameObject AdBtnGrp = nodes["GOADGrp"].GameObject;
        GameObject notBuyBtnGrp = nodes["GONotBuyGrp"].GameObject;

        saleBtnGrp.SetActive(false);
        soldoutBtnGrp.SetActive(false);
        regenBtnGrp.SetActive(false);
        AdBtnGrp.SetActive(false);
        nodes["GOADCoverBtn"].GameObject.SetActive(false);
        notBuyBtnGrp.SetActive(false);

        BuffShop item = Global.Manager.UI.Data.BuffShop[idx];

        if (item.Info.ID == (int)SHOP_BUFF.LEVEL_ACCUMULATE) {
            isTimer = false;
        }


        // FOR_5_MINUTES is left out here because its countdown is decided by TTL further down.
        if (item != null && info.Cooltime > 0 && item.CoolTime() > 0 && info.ID != (int)SHOP_BUFF.FOR_5_MINUTES) {
            isTimer = true;
            regenBtnGrp.SetActive(true);
            return;
        }

        int price = Global.Manager.UI.Data.BuffShop[idx].GetPrice();
        if (price > 0) {
            // BuyingCash is cast straight to the ASSET key whose balance is compared with the
            // price.
            bool hasCost = Global.Data.User.Assets[(ASSET)info.BuyingCash].Value >= price;

            if(info.ID == (int)SHOP_BUFF.FOR_5_MINUTES) {
                if(!hasCost) {
                    float limitTime = Table.Manager.Inst.Reader.CONST["Game_Speed_3_Buy_Limit"].Value;

                    // For the five-minute item, sold out shows only when funds are short and the
                    // cooldown is at most the buy limit minus one lifetime; a limit of 3600 with a
                    // lifetime of 300 gives 3300.
                    if (item.CoolTime() <= limitTime - info.Lifetime) {
                        soldoutBtnGrp.SetActive(true);
                        return;
                    }
                }
            } else if(!hasCost && item.CoolTime() <= 0) {
                soldoutBtnGrp.SetActive(true);
                return;
            }
        }

        //배속 아이템일 경우 예외 처리
        if (info.Type == (int)SHOP_BUFF.TIME_UP && info.BuyingCash == (int)ASSET.AD_SPEED && Global.Manager.UI.Data.GameSpeed.IsPeriodSpd()) {
            // The ad handler is removed and the cover shown, so the ad group is visible but does
            // nothing when tapped.
            UIEventListener.Get(nodes["GOADBuyBtnGrp"].GameObject).onClick = null;
            AdBtnGrp.SetActive(true);
            nodes["GOADCoverBtn"].GameObject.SetActive(true);
            return;
        }

        if(info.BuyingCash == (int)ASSET.CASH) {
            if (item.CoolTime() == 0 || info.Type == (int)SHOP_BUFF.FREE_RANDOM_UPGRADE) {
                bool isAccAble = false;
                bool isMaxLv = false;
                bool isNull = false;
                bool isNoLimitLv = false;

                // Accessible once the item level reaches PartyLv times Shop_AccLv_Condition; party
                // level 10 with a constant of 0.5 gives a threshold of 5.
                isAccAble = item.Level >= (Global.Data.User.PartyLv * Table.Manager.Inst.Reader.CONST["Shop_AccLv_Condition"].Value) ? true : false;
                isMaxLv = item.Level >= info.MaxLevel ? true : false;
                isNull = item == null ? true : false;
                isNoLimitLv = info.MaxLevel == 0 ? true : false;

                // The sold-out group is shown first, then swapped for the sale group when the item
                // is neither accessible nor at max level, or when MaxLevel is 0.
                bool isSoldOut = (!isAccAble && !isMaxLv) || isNull || isNoLimitLv ? true : false;


                soldoutBtnGrp.SetActive(true);
                if(isAccAble) {
                    // Shows the next required level as (Level + 2) divided by the constant,
                    // truncated; Level 3 with a constant of 0.5 gives 10.
                    int accessable = (int)((item.Level + 2) / Table.Manager.Inst.Reader.CONST["Shop_AccLv_Condition"].Value);
                    nodes["LBSolodOutTitle"].Label.text = Table.Manager.Inst.Reader.UIText["UI_ETC_001"].Text + " : " + Table.Manager.Inst.Reader.UIText["UI_Character_004"].Text + accessable;
                }
                if (isSoldOut) {
                    soldoutBtnGrp.SetActive(false);
                    saleBtnGrp.SetActive(true);
                }
                return;
            }
        }
        
        if(info.ID == (int)SHOP_BUFF.FOR_5_MINUTES) {
            float limitTime = Table.Manager.Inst.Reader.CONST["Game_Speed_3_Buy_Limit"].Value;
            // Sale shows while TTL plus one lifetime stays within the buy limit; otherwise the
            // countdown runs in the regen group.
            if (item.TTL() <= limitTime - info.Lifetime) {
                soldoutBtnGrp.SetActive(false);
                saleBtnGrp.SetActive(true);
            } else {
                isTimer = true;
                regenBtnGrp.SetActive(true);
            }
            return;
        }
        
        // Reached by the remaining non-cash items; with no cooldown, the ad group shows with its
        // cover off so it can be tapped.
        if(item == null || item.CoolTime() == 0) {
            AdBtnGrp.SetActive(true);
            nodes["GOADCoverBtn"].GameObject.SetActive(false);
        }
    }

    //남은 시간을 갱신
    private void RunTimer() {
        // For FOR_5_MINUTES and the two discount types, CoolTime is treated as an end time in
        // seconds, so the current time is subtracted; other types use the value directly as the
        // seconds left.
        BuffShop buffShop = Global.Manager.UI.Data.BuffShop[idx];
        long runTimer = (long)Global.Manager.UI.Data.BuffShop[idx].BuffShopItem.CoolTime;

        if (buffShop.Info.Type == (int)SHOP_BUFF.FOR_5_MINUTES || buffShop.Info.Type == (int)SHOP_BUFF.DISCOUNT_RANDOM_UPGRADE || buffShop.Info.Type == (int)SHOP_BUFF.DISCOUNT_RANDOM_UPGRADE_TWO) {
            runTimer -= Utils.Secs();
        }

        // At zero the row re-runs Init, which resets isTimer and rebuilds the buttons from current
        // data.
        if (runTimer <= 0) {
            runTimer = 0;
            Init(idx);
        }        
        
        // A day is 86400 seconds. A countdown of a day or more uses the typed format with mode 1;
        // for example, 90000 seconds gives day 1.
        int day = (int)runTimer / 86400;
        string timerStr = string.Empty;

        if (day > 0) {
            timerStr = Global.Manager.UI.Util.ConvertSecToTimeTypeString(runTimer, 1);
        } else {
            timerStr = Global.Manager.UI.Util.ConvertSecToTimeString(runTimer);
        }

        timer.text = timerStr;
    }

    //광고 로딩 실패시 광고 버튼 차단 라벨 띄움
    private void IsLoadedAd() {
        // Runs every frame while isAD is set, so the ad handler stays removed and the cover stays
        // shown.
        UIEventListener.Get(nodes["GOADBuyBtnGrp"].GameObject).onClick = null;
        nodes["GOADCoverBtn"].GameObject.SetActive(true);
    }

    //버튼 클릭 이벤트
    private void BtnClick(GameObject go) {

        if (isJob) {
            return;
        }

        switch (go.name) {
            case "GOBuyBtnGrp":
                // The buy panel gets this row's table entry as its only argument.
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.BUFF_SHOP_BUY_PANEL, new object[] { info });
                break;
            case "GOADBuyBtnGrp":
                isJob = true;
                ItemBuyAD();
                break;
            case "GONotBuyBtnGrp":
                Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_SHOP_PANEL);
                break;
            default:
                break;
        }
    }

    //재화로 구매
    private void ItemBuyCost() {
        // Both purchase paths report back through Next.
        Global.Manager.UI.Data.BuffShop.BuyGoodsByAsset(idx, Next);
    }

    /// <summary>
    /// On success the row redraws and plays the open effect. isJob is cleared either way, so the
    /// buttons respond again.
    /// </summary>
    protected void Next(bool isSuccess = true) {
        if(isSuccess) {
            SetData();            
            partclePlay.Play();
        }
        isJob = false;
    }

    //AD로 구매
    private void ItemBuyAD() {
        Global.Manager.UI.Data.BuffShop.BuyGoodByAD(idx, Next);
    }

    //이벤트 아이콘 처리
    private void SetEventIcon() {
        // A goods event for this index relabels the sale button with its message and stores its
        // end time, so Update can later hide the badge. A null ByteBuffer means there is no event.
        GameObject eventIcon = nodes["GOEventIcon"].GameObject;
        if (Global.Info.Events == null) {
            eventIcon.SetActive(false);
            return;
        }
        CEvent eventInfo = Global.Info.Events.GetEvent(SHOP_EVENT.GOODS, idx);
        if (eventInfo.ByteBuffer == null) {
            eventIcon.SetActive(false);
            return;
        }
        eventIcon.SetActive(true);
        nodes["LBSaleTitle"].Label.text = eventInfo.ShopMessage;
        eventEndTime = Global.Info.Events.GetEventEndTime(SHOP_EVENT.GOODS, idx);
    }

    private void ResetEventIcon() {
        // Once local now passes the end time, this hides the badge and reruns SetBtn, which writes
        // the normal sale title back.
        DateTime endDate = Global.Utils.ToLocalTime(eventEndTime);
        DateTime nowDate = Global.Utils.ToLocalTime();

        if (DateTime.Compare(nowDate, endDate) > 0) {
            nodes["GOEventIcon"].GameObject.SetActive(false);
            SetBtn(); 
        }
    }

    /// <summary>
    /// Shows only the not-buy group, whose button opens the goodnight panel through BtnClick.
    /// </summary>
    private void SetGoodnightBtn() {
        nodes["GOOnSaleBtnGrp"].GameObject.SetActive(false);
        nodes["GORegenBtnGrp"].GameObject.SetActive(false);
        nodes["GOSoldOutBtnGrp"].GameObject.SetActive(false);
        nodes["GOADGrp"].GameObject.SetActive(false);
        nodes["GONotBuyGrp"].GameObject.SetActive(false);

        nodes["LBNotBuyDesc"].Label.text = info.Name; // 바로숙면

        nodes["LBRegeonTitle"].Label.text = Table.Manager.Inst.Reader.UIText["UI_Shop_007"].Text; // 즉시구매

        UIEventListener.Get(nodes["GONotBuyBtnGrp"].GameObject).onClick = BtnClick;

        nodes["GONotBuyGrp"].GameObject.SetActive(true);
    }

}
