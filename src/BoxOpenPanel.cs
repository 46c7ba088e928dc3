/*
 * Runs the box-opening reveal for a list of rewards: Init takes the reward list, the box row index
 * and an optional shop entry, and SetData rebuilds the goods list, the icons, the cost labels and
 * the animation. Rewards with the same type and value are merged, shuffled and numbered, then a
 * chain of tween callbacks plays the closed box, then the open box, then each item in turn, one
 * after another. When the last item finishes, the rebuy button is set up. A successful purchase
 * response feeds the new rewards back into SetData, so one panel instance can run several openings
 * in a row.
 */
#region

using System;
using System.Collections.Generic;
using App.Enum;
using App.Net;
using App.UI;
using static App.UI.UIApiList;
using Core.Utils;
using Firebase.Analytics;
using Table;
using TBL.Data;
using UnityEngine;

#endregion

public class BoxOpenPanel : TSBasePanel
{
    /// <summary>
    /// Built once on the first Init from the panel's child objects by name, and reused on later
    /// Inits.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;
    private int boxIdx;
    /// <summary>
    /// Icon instances only grow: each opening adds objects just for entries beyond the current
    /// count, and reuses the existing ones through the wrap content.
    /// </summary>
    private List<UnityNode> prefabPool;
    private List<BoxGoods> nowList;
    private EFUIWrapContent wrap;
    private GameObject grid;
    private RewardList rewardList;
    private CArmsShop shopItem;
    /// <summary>
    /// Index in nowList of the item being revealed; it is advanced by the scale-tween callbacks.
    /// </summary>
    private int nowIdx;
    /// <summary>
    /// While true, the wrap callback keeps items hidden so recycled cells don't show rewards before
    /// the box has opened; it turns false when the open-box fade ends.
    /// </summary>
    private bool isReady = true;

    public BoxOpenPanel()
    {
    }

    /// <summary>
    /// Expects data[0] as RewardList and data[1] as the box index, with an optional data[2] shop
    /// entry; without data[2], shopItem stays an empty CArmsShop, which SetAsset and SetReBuyBtn
    /// read as "not bought from a shop".
    /// </summary>
    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        shopItem = new CArmsShop();
        if (nodes == null)
        {
            nodes = new Dictionary<string, UnityNode>();
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            grid = nodes["GOItemGrid"].GameObject;
            wrap = grid.GetComponent<EFUIWrapContent>();
            prefabPool = new List<UnityNode>();
            nowList = new List<BoxGoods>();
            SetEvent();
        }

        // Fewer than three arguments keeps the fresh empty entry made above, not the one from an
        // earlier Init.
        if (data.Length >= 3)
        {
            shopItem = (CArmsShop)data[2];
        }

        SetData((RewardList)data[0], (int)data[1]);
    }

    public override void EndPanel()
    {
        base.EndPanel();
        gameObject.SetActive(false);
    }

    public override void UpdateAsset(ASSET type)
    {
        base.UpdateAsset(type);
        if (type == ASSET.DIAMOND)
        {
            SetAsset();
        }
    }

    /// <summary>
    /// A non-empty pool means an earlier opening ran, so its tween callbacks and item data are
    /// cleared first; otherwise ActionBoxMotion would add a second set of onFinished handlers and
    /// the old chain would fire again.
    /// </summary>
    private void SetData(RewardList rewardList, int boxIdx)
    {
        if (prefabPool.Count > 0)
        {
            ClearOnFinish();
            nowIdx = 0;
            isReady = true;
            nodes["SPCloseBoxIcon"].GameObject.SetActive(false);
            nodes["SPBoxIcon"].GameObject.SetActive(false);
        }

        this.rewardList = rewardList;
        this.boxIdx = boxIdx;
        SetAsset();
        SetRewardGoodsList();
        SetBoxIcon();
        DisActiveReBuyBtn();
        // Hides every pooled icon before the box animation so that only revealed items become
        // visible.
        AllDisActive();
        wrap.SetFocusToCenter(nowIdx);
        ActionBoxMotion();
    }

    /// <summary>
    /// Entries with count below 1 are skipped; duplicates are summed, so two rewards of type 3,
    /// value 7 with counts 2 and 5 give one entry with count 7; type 6 rewards also trigger a
    /// character refresh keyed by the value's UnitType.
    /// </summary>
    private void SetRewardGoodsList()
    {
        nowList.Clear();
        for (int i = 0, n = rewardList.Count; i < n; i++)
        {
            var isSame = false;
            if (rewardList[i].count < 1)
                continue;

            if (rewardList[i].type == 6)
                Global.Manager.UI.Panel.PCUpdate(rewardList[i].value, Table.Manager.Inst.Reader.Character[rewardList[i].value].UnitType);

            for (int j = 0, jn = nowList.Count; j < jn; j++)
            {
                if (nowList[j].type == rewardList[i].type && nowList[j].value == rewardList[i].value)
                {
                    nowList[j].count += rewardList[i].count;
                    isSame = true;
                }
            }

            if (!isSame)
            {
                BoxGoods goods = new BoxGoods();
                goods.idx = 0;
                goods.value = rewardList[i].value;
                goods.count = rewardList[i].count;
                goods.type = rewardList[i].type;
                nowList.Add(goods);
            }
        }

        // Indices are assigned after the shuffle, so idx is the reveal order that FindIdxToGO
        // matches against nowIdx.
        Global.Manager.UI.Util.ShuffleList(nowList);
        for (int i = 0, n = nowList.Count; i < n; i++)
        {
            nowList[i].idx = i;
        }

        SetListItem();
    }

    private void SetListItem()
    {
        // Starting at the pool size creates only the missing icons: with 4 pooled and 6 goods, two
        // new objects are loaded for nowList[4] and nowList[5].
        for (int i = prefabPool.Count, n = nowList.Count; i < n; i++)
        {
            AllcateIcon(nowList[i]);
        }

        wrap.onInitializeItem = OnInitializeItem;
        SortList();
    }

    private void AllcateIcon(BoxGoods reward)
    {
        GameObject go = Global.Manager.Resource.LoadUiResource("UI/Shop/OpenBoxGoodsItem");
        Global.Manager.UI.Util.SetChild(grid, go);
        var item = go.GetComponent<OpenBoxGoodsItem>();

        item.Init(reward);
        prefabPool.Add(new UnityNode(go.transform));
    }

    private void SortList()
    {
        wrap.SetMinMaxIndex(nowList.Count);
        wrap.ResetClipping();
        wrap.SortBasedOnScrollMovement();
    }

    /// <summary>
    /// Callback from the wrap content; realIndex may be negative, so its absolute value picks the
    /// entry, and cells past the list end are hidden.
    /// </summary>
    public void OnInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (nowList.Count > Mathf.Abs(realIndex))
        {
            OpenBoxGoodsItem item = go.GetComponent<OpenBoxGoodsItem>();
            BoxGoods slot = nowList[Mathf.Abs(realIndex)];
            item.Init(slot);
            go.name = slot.value.ToString();
            if (isReady)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
            }
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void AllDisActive()
    {
        for (int i = 0, n = prefabPool.Count; i < n; i++)
        {
            prefabPool[i].GameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Three-stage chain: the closed box slides, then the open-box sprite fades in, then the first
    /// item (nowIdx 0) scales in with its particles; the remaining items are chained by SetEndEvt.
    /// </summary>
    private void ActionBoxMotion()
    {
        var closeTween = nodes["SPCloseBoxIcon"].transform.GetComponent<TweenPosition>();
        closeTween.ResetToBeginning();
        nodes["SPBoxIcon"].GameObject.SetActive(false);
        nodes["SPCloseBoxIcon"].GameObject.SetActive(true);

        closeTween.onFinished.Add(new EventDelegate(() =>
        {
            nodes["SPCloseBoxIcon"].GameObject.SetActive(false);
            nodes["SPBoxIcon"].GameObject.SetActive(true);
            var tween = nodes["SPBoxIcon"].transform.GetComponent<TweenAlpha>();
            var bgTp = nodes["SPIconBg"].transform.GetComponent<TweenPosition>();
            tween.ResetToBeginning();
            tween.PlayForward();
            tween.onFinished.Add(new EventDelegate(() =>
            {
                isReady = false;
                bgTp.PlayForward();
                var go = FindIdxToGO();
                if (go != null)
                {
                    var scale = go.transform.GetComponent<TweenScale>();
                    var particle = go.transform.GetComponent<OpenBoxGoodsItem>().partclePlay;
                    SetEndEvt(scale);
                    go.GameObject.SetActive(true);
                    wrap.SetFocusToCenter(nowIdx);
                    scale.ResetToBeginning();
                    scale.PlayForward();
                    particle.Play(false);
                }
            }));
        }));

        closeTween.PlayForward();
    }

    /// <summary>
    /// Each item's scale-finish handler advances nowIdx and starts the next item, adding the same
    /// handler to it. After the last one, fewer than 6 items centres on nowIdx / 2 in integer
    /// division (5 items gives 2), more resets clipping, and the rebuy button is shown.
    /// </summary>
    private void SetEndEvt(TweenScale ts)
    {
        ts.onFinished.Add(new EventDelegate(() =>
            {
                nowIdx++;
                if (nowIdx < nowList.Count)
                {
                    try
                    {
                        var go = FindIdxToGO();
                        var scale = go.TweenScale;
                        var particle = go.transform.GetComponent<OpenBoxGoodsItem>().partclePlay;
                        SetEndEvt(scale);
                        go.GameObject.SetActive(true);
                        wrap.SetFocusToCenter(nowIdx);
                        scale.ResetToBeginning();
                        scale.PlayForward();
                        particle.Play(false);
                    }
                    catch (UnityException e)
                    {
                        AppLogger.Warn(e.Message);
                    }
                }
                else
                {
                    if (nowIdx < 6)
                    {
                        wrap.SetFocusToCenter((int)Mathf.Ceil(nowIdx / 2));
                    }
                    else
                    {
                        wrap.ResetClipping();
                    }

                    SetReBuyBtn();
                }
            }
        ));
    }

    /// <summary>
    /// Clears the handlers added by ActionBoxMotion and SetEndEvt, and resets each icon's data,
    /// before a new opening starts.
    /// </summary>
    private void ClearOnFinish()
    {
        var tween = nodes["SPBoxIcon"].transform.GetComponent<TweenAlpha>();
        var closeTween = nodes["SPCloseBoxIcon"].transform.GetComponent<TweenPosition>();

        tween.onFinished.Clear();
        closeTween.onFinished.Clear();

        for (int i = 0, n = prefabPool.Count; i < n; i++)
        {
            prefabPool[i].TweenScale.onFinished.Clear();
            var dat = prefabPool[i].transform.GetComponent<OpenBoxGoodsItem>();
            dat.ClearData();
        }
    }

    /// <summary>
    /// Returns the pooled icon whose item idx equals nowIdx, skipping those marked -1, or null when
    /// none matches.
    /// </summary>
    private UnityNode FindIdxToGO()
    {
        for (int i = 0, n = prefabPool.Count; i < n; i++)
        {
            if (prefabPool[i].transform.GetComponent<OpenBoxGoodsItem>().idx == -1)
                continue;
            if (prefabPool[i].transform.GetComponent<OpenBoxGoodsItem>().idx == nowIdx)
                return prefabPool[i];
        }

        return null;
    }

    /// <summary>
    /// Without a shop entry, shows the diamond balance in grouped digits; otherwise shows the
    /// balance of the entry's sell currency through BigInteger display.
    /// </summary>
    private void SetAsset()
    {
        if (shopItem.ByteBuffer == null)
        {
            nodes["LBCost"].Label.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
            nodes["SPCostIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(ASSET.DIAMOND);
        }
        else
        {
            var type = (ASSET)shopItem.SellType;
            nodes["LBCost"].Label.text = new Core.BigInt.BigInteger(Global.Data.User.Assets[type].Value).ToDisplay(false);
            nodes["SPCostIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(type);
        }
    }

    private void SetBoxIcon()
    {
        nodes["SPCloseBoxIcon"].Sprite.spriteName =
            Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx].IconSprite;
        nodes["SPBoxIcon"].Sprite.spriteName = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx].OpenIconSprite;
    }

    private void DisActiveReBuyBtn()
    {
        nodes["GOReopenBtnGrp"].GameObject.SetActive(false);
    }

    /// <summary>
    /// Stays hidden when there is no shop entry or its Type is 2. Otherwise it shows the current
    /// buy price; if the balance can't pay it, the cover is shown and the click handler removed.
    /// Any exception hides the group and logs.
    /// </summary>
    private void SetReBuyBtn()
    {
        try
        {
            if (shopItem.ByteBuffer == null || shopItem.Type == 2)
            {
                nodes["GOReopenBtnGrp"].GameObject.SetActive(false);
                return;
            }

            var cost = Global.Data.User.ShopBoxMap.GetBuyPrice(shopItem.Index);
            nodes["GOReopenBtnGrp"].GameObject.SetActive(true);
            nodes["GOCoverBtn"].GameObject.SetActive(false);
            nodes["GOReopenBtnGrp"].GameObject.SetActive(true);
            UIEventListener.Get(nodes["GOReopenBtnGrp"].GameObject).onClick = BuyBox;
            var type = (ASSET)shopItem.SellType;
            if (type == ASSET.DIAMOND)
            {
                nodes["LBReopenCost"].Label.text = cost.ToString("n0");
            }
            else
            {
                nodes["LBReopenCost"].Label.text = new Core.BigInt.BigInteger(cost).ToDisplay(false);
            }

            nodes["SPReopenIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetAssetTypeIconName(type);
            if (Global.Data.User.Assets[type].Value < cost) //비용부족
            {
                nodes["GOCoverBtn"].GameObject.SetActive(true);
                UIEventListener.Get(nodes["GOReopenBtnGrp"].GameObject).onClick = null;
            }
        }
        catch (Exception e)
        {
            nodes["GOReopenBtnGrp"].GameObject.SetActive(false);
            AppLogger.Error("BoxOpenPanel.SetRebuyBtn : {0}", e.Message);
        }
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
    }

    private void BuyBox(GameObject go)
    {
        App.Net.ShopBuyBox.Req req = new App.Net.ShopBuyBox.Req();
        req.idx = shopItem.Index;

        App.UI.UIApiList.ShopBuyBox apiList = new App.UI.UIApiList.ShopBuyBox();
        apiList.Req(req, BuyBoxResp);
    }

    /// <summary>
    /// A null ack changes nothing. Otherwise rewards are applied and the sell-currency balance set,
    /// a spend event with the absolute cost is logged for diamond, PvP coin or raid point, and a
    /// non-null reward list restarts the reveal with the same box index.
    /// </summary>
    protected void BuyBoxResp(App.Net.ShopBuyBox.Ack ack)
    {
        if (ack == null)
            return;

        var rewardList = ack.rewardList;
        Global.Box.Arms.ApplyRewardList(rewardList);
        var type = (ASSET)shopItem.SellType;
        if (ack.asset != null)
        {
            Global.Data.User.Assets[type].SetCost(ack.asset.value);
            switch (type)
            {
                case ASSET.DIAMOND:
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
                        new Parameter(FirebaseAnalytics.ParameterItemName, "ShopBuyBox"),
                        new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.DIAMOND.ToString()),
                        new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.asset.cost))));
                    break;
                case ASSET.PVP_COIN:
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
                        new Parameter(FirebaseAnalytics.ParameterItemName, "ShopBuyBox"),
                        new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.PVP_COIN.ToString()),
                        new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.asset.cost))));
                    break;
                case ASSET.RAID_POINT:
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
                        new Parameter(FirebaseAnalytics.ParameterItemName, "ShopBuyBox"),
                        new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, ASSET.RAID_POINT.ToString()),
                        new Parameter(FirebaseAnalytics.ParameterValue, Mathf.Abs(Convert.ToInt64(ack.asset.cost))));
                    break;
            }
        }

        if (rewardList != null)
        {
            SetData(rewardList, boxIdx);
            Global.Manager.UI.Panel.ForceRefrashWeapon();
        }
    }

    public class BoxGoods
    {
        /// <summary>
        /// Reveal position after shuffling; matched against nowIdx during the animation.
        /// </summary>
        public int idx;
        public int type;
        public int value;
        public int count;
    }
}
