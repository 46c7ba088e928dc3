/*
 * Shows the result of a cleared dungeon run: a title with the cleared level, the box and weapon
 * won, and a retry button. Its ticket type depends on whether the dungeon's DungeonType is 1. Init
 * needs a DungeonClear.Ack as its first data argument. It builds the node lookup, click handlers
 * and effect only on the first call and refreshes the rest on every call. Retry queues a
 * DungeonLevelUp request whose reply updates the user's dungeon and tickets and loads the Dungeon
 * scene. Closing returns to DungeonJoin.
 */
using System;
using System.Collections.Generic;
using App.Net;
using App.UI;
using Core.Utils;
using UnityEngine;

public class DgClearPanel : TSBasePanel
{
    [SerializeField]
    private UISprite iconKey;

    /// <summary>
    /// Named child nodes, built on the first Init and kept across later ones.
    /// </summary>
    private Dictionary<string, UnityNode> nodes;
    private App.Net.DungeonClear.Ack ack;
    /// <summary>
    /// One ParticleSystem per direct child of the effect prefab, stopped and replayed on each Init.
    /// </summary>
    private List<ParticleSystem> fxList;
    
    public DgClearPanel() { }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // The effect prefab is instantiated once under this panel; later Inits only stop and
        // restart its particles.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            SetEvent();
            
            fxList = new List<ParticleSystem>();
            var fxGo = NGUITools.AddChild(gameObject, Global.Manager.Resource.LoadUiResource("Effects/UI/GoldDungeon_eff")).transform;
            for (int i = 0, end = fxGo.childCount; i < end; i++)
            {
                fxList.Add(fxGo.GetChild(i).GetComponent<ParticleSystem>());
            }
        }
        
        // All effects are stopped first so they play again only for dungeons of type 1.
        for (int i = 0, end = fxList.Count; i < end; i++)
        {
            fxList[i].Stop();
        }
        
        if (Singleton<Table.Manager>.Inst.Reader.DungeonData[Global.Manager.UI.Data.Dungeon.idx].DungeonType == 1)
        {
            for (int i = 0, end = fxList.Count; i < end; i++)
            {
                fxList[i].Play();
            }
            EFUISoundPlay sound = this.GetComponent<EFUISoundPlay>();
            if (null != sound)
            {
                sound.OnApply();
            }
        }

        // The cast throws InvalidCastException if data[0] is not a DungeonClear.Ack; SetRewardInfo
        // reads this field.
        ack = (App.Net.DungeonClear.Ack)data[0];
        
        
        SetTitle();
        SetRetryBtn();
        SetRewardInfo();
    }

    public void SetEvent()
    {
        // Both handlers are set here; SetRetryBtn may later clear or restore the retry handler
        // depending on tickets.
        UIEventListener.Get(nodes["GOQuitBtnGrp"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GORetryBtnGrp"].GameObject).onClick = ClickRetryBtn;
    }

    public override void ClickCloseBtn(GameObject go)
    {
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
        Global.Manager.UI.Data.Dungeon.level = dungeon.NowLevel;
        Global.Manager.UI.Panel.LoadScene("DungeonJoin");
    }
    
    private void SetTitle()
    {
        int dgIdx = Global.Manager.UI.Data.Dungeon.idx;
        App.Net.DungeonClear.Req req = Global.Manager.Battle.Dungeon.ClearReq;
        // The level comes from the clear request sent for the battle, so the title shows the level
        // just cleared.
        int nowLv = req.NowLv;
        string dgName = Singleton<Table.Manager>.Inst.Reader.DungeonData[dgIdx].DungeonName;

        dgName = string.Join(" ", dgName.Split('\n'));
        nodes["LBClearTitle"].Label.text = dgName + " " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_Character_002"].Text + nowLv + " " + Singleton<Table.Manager>.Inst.Reader.UIText["UI_Dungeon_039"].Text;
    }

    /// <summary>
    /// Fills the box and weapon reward from the table rows named by ack. A missing key or other
    /// error is logged and shown in a popup that uses the exception message as its UI text key.
    /// </summary>
    private void SetRewardInfo()
    {
        try
        {
            TBL.Data.CArmsBoxDesc box = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[ack.boxID];
            TBL.Data.CArms arms = Singleton<Table.Manager>.Inst.Reader.Arms[ack.arm];

            string boxName = box.Name;
            string boxIcon = box.IconSprite;
            string weaponName = arms.Name;
            string atlasName = arms.AtlasName;
            string weaponIcon = arms.ArmIcon;
            int weaponGrade = arms.Grade;

            nodes["LBBoxName"].Label.text = boxName;
            nodes["SPBoxIcon"].Sprite.spriteName = boxIcon;

            string itemColor = string.Empty;
            // NGUI colour tags in [RRGGBBAA] form colour the weapon name by grade. Grades outside
            // 2 to 6 get no tag and keep the label's own colour.
            switch (weaponGrade)
            {
                case 2:
                    itemColor += "[00FF0CFF]";
                    break;
                case 3:
                    itemColor += "[00DFFFFF]";
                    break;
                case 4:
                    itemColor += "[FF7FF6FF]";
                    break;
                case 5:
                    itemColor += "[FF361FFF]";
                    break;
                case 6:
                    itemColor += "[FFA96AFF]";
                    break;
            }

            itemColor += weaponName;

            if (nodes["SPWpIcon"].Sprite.atlas.name != weaponName)
            {
                nodes["SPWpIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + atlasName);
                nodes["SPWpIcon"].transform.localScale = new Vector3(arms.InfoIconSize, arms.InfoIconSize, 0.0f);
            }
            string count = "X";

            // Counts above 9 get a space after the "X", so 5 shows "X5" and 12 shows "X 12".
            count += ack.count > 9 ? " " : string.Empty;
            count += ack.count;
            nodes["LBWpCnt"].Label.text = count;
            nodes["SPWpIcon"].Sprite.spriteName = weaponIcon;
            nodes["LBWpName"].Label.text = itemColor;
        }
        catch (Exception e)
        {
            AppLogger.OnException(e);
            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.POPUP_PANEL, Global.Manager.UI.Util.UIText("UI_ETC_140"), Global.Manager.UI.Util.UIText(e.Message));
        }
    }

    private void SetRetryBtn()
    {
        // DungeonType 1 selects the gold ticket and its key icon; any other type uses normal
        // dungeon tickets.
        bool isGold = Singleton<Table.Manager>.Inst.Reader.DungeonData[Global.Manager.UI.Data.Dungeon.idx].DungeonType == 1;
       
        iconKey.spriteName = isGold ? "icon_key02" : "icon_key01";
       
        if (isGold)
        {
            nodes["LBRetryCost"].Label.text = StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str(Global.Data.User.GoldDungeonTicket.Count.ToString("n0")), "/1"));
            // Without a ticket the handler is removed as well as covered, and it is set back when
            // tickets are available, because SetEvent runs only on the first Init.
            if (Global.Data.User.GoldDungeonTicket.Count < 1)
            {
                nodes["GORetryBtnCover"].GameObject.SetActive(true);
                UIEventListener.Get(nodes["GORetryBtnGrp"].GameObject).onClick = null;
            }
            else
            {
                nodes["GORetryBtnCover"].GameObject.SetActive(false);
                UIEventListener.Get(nodes["GORetryBtnGrp"].GameObject).onClick = ClickRetryBtn;
            }       
        }

        else
        {
            nodes["LBRetryCost"].Label.text = Global.Data.User.DungeonTicket.Count + "/1";
            if (Global.Data.User.DungeonTicket.Count < 1)
            {
                nodes["GORetryBtnCover"].GameObject.SetActive(true);
                UIEventListener.Get(nodes["GORetryBtnGrp"].GameObject).onClick = null;
            }
            else
            {
                nodes["GORetryBtnCover"].GameObject.SetActive(false);
                UIEventListener.Get(nodes["GORetryBtnGrp"].GameObject).onClick = ClickRetryBtn;
            } 
        }
    }
    /// <summary>
    /// Level data is reset before the request so it matches the dungeon's current level. The
    /// request is queued rather than sent at once, and a connecting panel covers the wait.
    /// </summary>
    private void ClickRetryBtn(GameObject go)
    {
        App.Net.Dungeon dungeon = Global.Data.User.GetDungeon(Global.Manager.UI.Data.Dungeon.idx);
        Global.Manager.UI.Data.Dungeon.level = dungeon.NowLevel;
        Global.Manager.UI.Data.Dungeon.SetDungeonLevel();

        App.Net.DungeonLevelUp.Req req = new App.Net.DungeonLevelUp.Req();
        req.idx = Global.Manager.UI.Data.Dungeon.idx;
        req.joins = Global.Data.User.Dungeons[Global.Data.User.CurrentDungeon].Joins;
        Singleton<App.Net.ApiTrans>.Inst.AddWaitQueue(req, OnOpenResp);
        Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
    }

    /// <summary>
    /// Closes the connecting panel before checking the result. It stores the returned dungeon as
    /// current, updates whichever ticket counts the reply carries and loads the Dungeon scene.
    /// </summary>
    private void OnOpenResp(string result, string reply, App.Net.ReqBase reqBase)
    {
        GameObject go = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SMALL_CONNECTING_PANEL);
        go.GetComponent<SubBasePanel>().EndPanel();

        Singleton<App.Net.ApiTrans>.Inst.IfErrorThrowException(result);
        App.Net.DungeonOpen.Ack ack = reply.Decode<App.Net.DungeonOpen.Ack>();

        Global.Data.User.CurrentDungeon = ack.dungeon.Index;
        Global.Data.User.Dungeons[ack.dungeon.Index] = ack.dungeon;
        if (ack.ticket != null)
            Global.Data.User.DungeonTicket.Set(ack.ticket);

        if (ack.goldTicket != null)
            Global.Data.User.GoldDungeonTicket.Set(ack.goldTicket);

        Global.Manager.UI.Data.Dungeon.SetDungeonLevel();
        Global.Manager.UI.Panel.LoadScene("Dungeon");
    }
}
