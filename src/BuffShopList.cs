/*
 * Manages the buff shop tab. It builds the visible entry list from the Shop table and feeds it to
 * a wrap content scroller, which reuses a small pool of BuffShopItem rows. It also runs a side
 * panel showing either the goodnight sleep button, a plain penguin panel with a sleep cooldown, or
 * a penguin package offer. The constructor builds the list once; Init rebuilds it and rewires the
 * scroller, while Update redraws the side panel on each call. SetGoodnightNotice decides whether
 * sleep mode is open and otherwise falls back to ShowEPenguinPackage. That method hands the first
 * package for sale to a CashShopItem created on first need, which can call Init back.
 */
using App;
using App.Enum;
using App.Game;
using App.Net;
using App.UI;
using Core.BigInt;
using Core.Utils;
using static Global;
using Table;
using Table.Ganerate;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class BuffShopList {
    private GameObject parent;
    private Transform panel;
    private GameObject grid;
    private EFUIWrapContent wrap;

    private List<CShop> nowBuffShopList;
    /// <summary>
    /// Rows created by AllcateIcon; filled only on the first SetBeffIcon call, and RefrashItems
    /// walks it.
    /// </summary>
    private List<GameObject> prefabPool;
    private GameObject penguinObject;
    private GameObject goodnightObject;
    /// <summary>
    /// Package slot. Every side panel path leaves exactly one of this, penguinObject and
    /// goodnightObject active.
    /// </summary>
    private GameObject EPenguinPeckageObject;

    private CContentPrice contentPrice;
    /// <summary>
    /// Created the first time a package is shown and then reused; its callbacks are reset before
    /// each Init.
    /// </summary>
    private CashShopItem cashShopItem;

    public BuffShopList(GameObject parent) {
        this.parent = parent;

        // Fixed child path; if a name is missing, Find returns null and the next line throws.
        panel = parent.transform.Find("BuffListGrp").Find("ItemGrp").Find("ItemList");
        grid = panel.Find("ItemGrid").gameObject;
        wrap = grid.GetComponent<EFUIWrapContent>();

        nowBuffShopList = new List<CShop>();
        prefabPool = new List<GameObject>();
        penguinObject = parent.transform.Find("DescGrp").gameObject;
        goodnightObject = parent.transform.Find("GoodSleepGrp").gameObject;
        EPenguinPeckageObject = parent.transform.Find("EPPackage_Slot").gameObject;

        SetShopList();
        SetGoodnightNotice();
    }

    public void Init() {
        SetBeffIcon();
        SetGoodnightNotice();
        Global.Info.GoodnightAlarmActive = false;
    }

    public void DisActive() {
        parent.SetActive(false);
    }

    public void OnActive() {
        parent.SetActive(true);
    }

    //스크롤에 표시될 상점 리스트 제작
    private void SetShopList() {
        // Rebuilds from the Shop table on each call. Entries with Visible 1 pass. The sleep entry
        // also needs party level at least the limit, positive per-minute rates and no planet run.
        // FREE_RANDOM_UPGRADE is dropped during a planet run. The result is sorted by Sorting,
        // ascending.
        nowBuffShopList.Clear();

        foreach (KeyValuePair<int, CShop> shopItem in Table.Manager.Inst.Reader.Shop) {
            CShop cShop = shopItem.Value;
            if (cShop.Visible == 1) { //숨김 모드가 1이라면 리스트에 표출하지 않는다.
                if (cShop.Type == (int)SHOP_BUFF.GOODNIGHT_SLEEPMODE) { // 숙면
                    int limitLv = (int)Table.Manager.Inst.Reader.CONST["SleepMode_Level_Limit"].Value;
                    int nowLv = Global.Data.User.PartyLv;
                    if(limitLv > nowLv) {
                        continue;
                    }

                    // 강림시에는 stagePerMin 와 karmaPerMin 이 0 이라 시간이 영원히 돌아감
                    // 해당 부분이 정상일 경우에 숙면 버튼 노출
                    if(Global.Data.User.ScenarioReborn.stagePerMin <= 0.0f || Global.Data.User.ScenarioReborn.karmaPerMin <= 0.0f) {
                        continue;
                    }

                    if(Global.Data.User.IsPlayingPlanet) {
                        continue;
                    }
                }

                // 천계 진행중인 경우에는 '보석 구매'는 팝업에 안보이도록 처리
                if (Global.Data.User.IsPlayingPlanet) {
                    if(cShop.Type == (int)SHOP_BUFF.FREE_RANDOM_UPGRADE) {
                        continue;
                    }
                }

                nowBuffShopList.Add(cShop);
            }
        }

        // List.Sort is not stable, so entries with equal Sorting may come out in either order.
        nowBuffShopList.Sort((x, y) =>
        {
            return x.Sorting.CompareTo(y.Sorting);
        });
    }

    private void SetBeffIcon() {
        // On the first call only, five rows are created for the first five sorted entries; after
        // that the wrap content reassigns them.
        if (prefabPool.Count < 1) {
            for (int i = 0; i < 5; i++) {
                AllcateIcon(nowBuffShopList[i].ID);
            }
        }

        SetShopList();
        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    //풀링 활용 중 ListItem을 초기화
    private void AllcateIcon(int shopIdx) {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/BuffShopItem");
        Global.Manager.UI.Util.SetChild(grid, go);
        BuffShopItem item = go.GetComponent<BuffShopItem>();
        item.Init(shopIdx);
        prefabPool.Add(go);
    }

    //Init의 Delegate로 Array List를 순회하며 풀링활용
    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex) {
        // realIndex can be negative, so its absolute value picks the entry; realIndex -2 shows the
        // third entry. Past the end of the list the row is hidden. The row is initialised with the
        // table ID, so BuffShop data is keyed by that ID.
        if (nowBuffShopList.Count > Mathf.Abs(realIndex)) {
            BuffShopItem item = go.GetComponent<BuffShopItem>();
            CShop cShop = nowBuffShopList[Mathf.Abs(realIndex)];

            item.Init(cShop.ID);
            go.name = cShop.ID.ToString();
            go.SetActive(true);
        } else {
            go.SetActive(false);
        }
    }

    private void SortList() {
        // Limits the scroll range to the list length before resetting clipping and order.
        wrap.SetMinMaxIndex(nowBuffShopList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    public void RefrashItems() {
        // Redraws each pooled row with its current index without re-running Init, so countdown and
        // event state carry over.
        for (int i = 0, imax = prefabPool.Count; i < imax; i++) {
            BuffShopItem item = prefabPool[i].GetComponent<BuffShopItem>();
            item.SetData();
        }
    }

    public void SetGoodnightNotice() {
        bool isActive = true;
        // Sleep is open only when party level meets SleepMode_Level_Limit, both per-minute rates
        // are positive and the battle mode is not PLANET; otherwise the penguin side is shown.
        int limitLv = (int)Table.Manager.Inst.Reader.CONST["SleepMode_Level_Limit"].Value;
        int nowLv = Global.Data.User.PartyLv;

        long nowTime = Utils.Secs();
        long sleepCoolTime = Global.Data.User.Sleep.resetDate;

        //제한 레벨 미만
        if (limitLv > nowLv) {
            isActive = false;
        }

        // 강림시에는 stagePerMin 와 karmaPerMin 이 0 이라 시간이 영원히 돌아감
        // 해당 부분이 정상일 경우에 숙면 버튼 노출
        if (Global.Data.User.ScenarioReborn.stagePerMin <= 0.0f || Global.Data.User.ScenarioReborn.karmaPerMin <= 0.0f) {
            isActive = false;
        }

        // 천계중일 경우에 숙면 버튼 미노출
        if (Global.Manager.Battle.Now.Mode == GAME_MODE.PLANET) {
            isActive = false;
        }

        if (!isActive) {
            //비활성화 상태
            penguinObject.SetActive(true);
            goodnightObject.SetActive(false);
            EPenguinPeckageObject.SetActive(false);

            ShowEPenguinPackage();

        } else {
            //활성화 상태	
            contentPrice = Table.Manager.Inst.Reader.ContentPrice[5]; // 5가 숙면모드 ID

            CShop shop = GetShopItem();

            // Minutes are turned into seconds throughout. restTime is the default allowance minus
            // the used time: 120 default minutes with 45 used gives 4500 seconds.
            long currSleepTime = Global.Data.User.Sleep.usedTimeMinute * 60; // 숙면모드의 사용됬던 시간
            long baseSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_AvailableTime_Default"].Value * 60;

            long maxSleepTime = (long)Table.Manager.Inst.Reader.CONST["Sleep_InSleepTime_Max"].Value * 60;

            long restTime = baseSleepTime - currSleepTime;

            long begin = Global.Data.User.Sleep.begin;
            long cooltime = (long)Table.Manager.Inst.Reader.CONST["sleep_cooltime_test"].Value * 60;

            if (0 < restTime) { // 진행가능 남은 시간이 존재할 경우
                penguinObject.SetActive(false);
                goodnightObject.SetActive(true);
                EPenguinPeckageObject.SetActive(false);

                GameObject btnGrp = goodnightObject.transform.Find("GOBtnGrp").gameObject;
                
                UILabel ttlLB = btnGrp.transform.Find("LBSleepBtnTime").GetComponent<UILabel>(); // 남은 시간
                UILabel btnTitleLB = btnGrp.transform.Find("LBSleepBtnTitle").GetComponent<UILabel>();
                GameObject disableBG = btnGrp.transform.Find("CoverBG").gameObject;
                disableBG.gameObject.SetActive(true);

                // Once the cooldown since begin has passed, the button is enabled, shows the
                // allowance left and opens the goodnight panel. Otherwise it stays covered with no
                // handler and shows the cooldown left; an 1800-second cooldown begun 600 seconds
                // ago shows 1200.
                if ((nowTime - begin) > cooltime) { // 쿨타임 초과되면
                    ttlLB.text = Global.Manager.UI.Util.ConvertSecToTimeString(restTime);
                    disableBG.gameObject.SetActive(false);
                    // Clearing before adding keeps repeated calls from stacking handlers.
                    btnGrp.GetComponent<UIButton>().onClick.Clear();
                    EventDelegate.Add(btnGrp.GetComponent<UIButton>().onClick, OnClickGoodnightBtn);
                    btnTitleLB.text = Global.Manager.UI.Util.UIText("UI_SLEEP_REMAINTIME");
                } else {
                    ttlLB.text = Global.Manager.UI.Util.ConvertSecToTimeString(cooltime - (nowTime - begin));
                    btnTitleLB.text = Global.Manager.UI.Util.UIText("UI_SLEEPMODE_30");
                    btnGrp.GetComponent<UIButton>().onClick.Clear();
                }
            } else { //진행가능 남은 시간이 없을 경우
                ShowEPenguinPackage();
            }
        }
    }

    private void ShowEPenguinPackage() {

        // With no package for sale and outside planet mode, the penguin panel shows a sleep
        // cooldown while resetDate is set and still ahead. Once it has passed, resetDate and
        // usedTimeMinute are zeroed locally and a SleepReset request is queued.
        long currTime = Utils.Secs();
        long sleepCoolTime = Global.Data.User.Sleep.resetDate;

        List<BillingItem> items = GetPenguinSerise();

        if (items.Count <= 0) { // 판매중인 패키지가 없으면
            penguinObject.SetActive(true);
            GameObject btnGrp = penguinObject.transform.Find("GOBtnGrp").gameObject;
            btnGrp.gameObject.SetActive(false);
            if (sleepCoolTime != 0 && Global.Manager.Battle.Now.Mode != GAME_MODE.PLANET) {
                if (sleepCoolTime - currTime > 0) { // 숙면 쿨타임이 남았다면
                    btnGrp.gameObject.SetActive(true);
                    UILabel btnTTLTimeLB = btnGrp.transform.Find("LBSleepCoolTime").GetComponent<UILabel>(); // 남은 시간
                    btnTTLTimeLB.text = Global.Manager.UI.Util.ConvertSecToTimeString(sleepCoolTime - currTime);
                } else {
                    Global.Data.User.Sleep.resetDate = 0;
                    Global.Data.User.Sleep.usedTimeMinute = 0;
                    ApiTrans.Inst.Push(new SleepReset.Req());
                }
            }

            goodnightObject.SetActive(false);
            EPenguinPeckageObject.SetActive(false);
        } else {
            penguinObject.SetActive(false);
            goodnightObject.SetActive(false);
            EPenguinPeckageObject.SetActive(true);

            if (cashShopItem == null) {
                GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/CashShopItem");
                Global.Manager.UI.Util.SetChild(EPenguinPeckageObject, go);
                cashShopItem = go.GetComponent<CashShopItem>();
            }

            cashShopItem.ClearDelegate();
            cashShopItem.getBillingItem = getBillingItem;
            cashShopItem.setShopList = Init;
            // Only the first package found is offered, in the enumeration order of BillingSeries.
            cashShopItem.Init(items[0].item.ProductID);
        }
    }

    private BillingItem getBillingItem(int idx) {
        // Wraps the Billing row at this index in a new BillingItem for CashShopItem.
        return new BillingItem(Table.Manager.Inst.Reader.Billing[idx]);
    }

    //판매 가능한 이 펭귄 시리즈를 검색해서 내용을 표시
    private List<App.UI.BillingItem> GetPenguinSerise() {
        // Each series is screened by its first entry: Tab 1 is skipped and its prior-purchase
        // check must pass. Then every entry of GoodsType 4 must pass the period, condition,
        // purchase history and union checks to be added.
        List<BillingItem> alphaShopItems = new List<BillingItem>(); //초기화

        foreach (KeyValuePair<int, BillingSeries> pair in Table.Manager.Inst.GenData.BillingSeries) {

            CBilling item = pair.Value[0];
            // 게임 내 구매 항목이면 패스
            if (item.Tab == 1)
                continue;

            //현재 보여지는 판매 가능 상품 검색
            //선행 구매 조건 최초 item으로 검증
            if (false == Global.Manager.UI.Util.CheckPrecedBuy(item))
                continue;

            for (int i = 0, imax = pair.Value.Count; i < imax; i++) {
                var insertItem = pair.Value[i];

                //펭귄 시리즈만 검색 함
                if (insertItem.GoodsType != 4)
                    continue;
                //판매 기한
                if (false == Global.Manager.UI.Util.CheckSalePeriod(insertItem))
                    continue;
                if (false == Global.Manager.UI.Util.CheckSaleCondition(insertItem))
                    continue;
                //구매 횟수
                if (false == Global.Manager.UI.Util.CheckHistoryBuy(insertItem))
                    continue;

                if (false == Global.Manager.UI.Util.CheckUnionBuy(insertItem))
                    continue;

                alphaShopItems.Add(new BillingItem(insertItem));
            }
        }
        return alphaShopItems;
    }

    private void OnClickGoodnightBtn() {
        Global.Manager.UI.Panel.ShowPanel(UI_PANEL.GOODNIGHT_SHOP_PANEL);
    }

    private CShop GetShopItem() {
        // Returns the first GOODNIGHT_SLEEPMODE entry in table order, or a new empty CShop if
        // there is none.
        CShop shop = new CShop();

        foreach (var item in Table.Manager.Inst.Reader.Shop) {
            CShop cShop = item.Value;

            if (cShop.Type == (int)SHOP_BUFF.GOODNIGHT_SLEEPMODE) {
                shop = cShop;
                break;
            }
        }
        return shop;
    }

    /// <summary>
    /// BuffShopList is not a MonoBehaviour, so this runs only when its owner calls it;
    /// ShowEPenguinPackage can run twice per call through SetGoodnightNotice.
    /// </summary>
    public void Update() {
        ShowEPenguinPackage();
        SetGoodnightNotice();
    }
}
