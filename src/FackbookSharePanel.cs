/*
 * Builds a share prompt for a party level, weapon or unit grade and shows today's share count
 * against a table limit. It hands the text to the platform share flow and, after a successful
 * share, reports the post to the server. The server reply updates diamonds and the post list
 * before the panel closes. Two buttons instead save local options that suppress the prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public class FackbookSharePanel : TSBasePanel 
{
    Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// Selects which title template SetInfo uses; set from data[0].
    /// </summary>
    private TYPE nowPanelType;
    /// <summary>
    /// Party level, weapon item key or unit key, depending on nowPanelType.
    /// </summary>
    private int value;
    private int value2;
    /// <summary>
    /// Title text built by SetInfo and sent unchanged as the share content.
    /// </summary>
    private string shareContent;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        // Node lookup and button handlers are set up only once and reused on later Inits.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);

            SetEvent();
        }

        nowPanelType = (TYPE)data[0];       //Type
        value = (int)data[1];
        if (data.Length > 2)                //특정 타입(Hero) 에서는 강화치도 넘어 온다
        {
            value2 = (int)data[2];
        }

        SetData();
    }

    private void SetData()
    {
        SetInfo();
        SetDesc();
    }

    private void SetInfo()
    {
        // Stays empty for a type with no case, so both the label and the share text would be
        // empty.
        string titleInfo = string.Empty;

        switch ( nowPanelType )
        {
            case TYPE.PARTY_LV:

                titleInfo = string.Format(Global.Manager.UI.Util.UIText("FB_SHARE_02"), value);

                break;

            case TYPE.WEAPON:

                TBL.Data.CArms armInfo = Global.Manager.UI.Data.Weapon.items[value].Desc;

                string arms = string.Empty;

                // Only grades 4 and 5 get a grade name; other grades format the title with an
                // empty grade part.
                if (armInfo.Grade == 4)
                {
                    arms = Global.Manager.UI.Util.UIText("UI_ArmGradeName_004");
                }

                if (armInfo.Grade == 5)
                {
                    arms = Global.Manager.UI.Util.UIText("UI_ArmGradeName_005");
                }

                titleInfo = string.Format(Global.Manager.UI.Util.UIText("FB_SHARE_03"), arms, armInfo.Name);

                break;

            case TYPE.GRADE:

                string unitName = Global.Manager.UI.Data.Unit[value].Desc.Name;

                titleInfo = string.Format(Global.Manager.UI.Util.UIText("FB_SHARE_04"), unitName, value2);

                break;

        }

        shareContent = titleInfo;

        nodes["LBTitleInfo"].Label.text = titleInfo;
    }

    private void SetDesc()
    {
        string desc = Global.Manager.UI.Util.UIText("FB_SHARE_08");

        // The daily limit comes from the constant table as a string value and is converted to int
        // for display.
        int maxCount = System.Convert.ToInt32(Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST["Daily_FacebookShare_Limit"].Value);

        nodes["LBDesc"].Label.text = string.Format(desc, Global.Data.User.FbPost.Count, maxCount.ToString());
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(nodes["GONeverSee"].GameObject).onClick = ClickWatchBtn;
        UIEventListener.Get(nodes["GOOneDay"].GameObject).onClick = ClickWatchBtn;
        UIEventListener.Get(nodes["GOFacebackShare"].GameObject).onClick = ClickShareBtn;
    }

    private void ClickWatchBtn( GameObject go )
    {
        // One handler serves both buttons and tells them apart by GameObject name, so renaming
        // either object in the prefab stops its branch from running.
        switch ( go.name )
        {
            case "GONeverSee":
                // "GONeverSee" sets FBShareOndayDeny and "GOOneDay" sets FBShareEveryDeny; each
                // saves local options before closing.
                Global.Info.LocalOption.FBShareOndayDeny = true;
                Global.Info.SaveLocalOption();

                ClickCloseBtn( go );
                break;

            case "GOOneDay":
                Global.Info.LocalOption.FBShareEveryDeny = true;
                Global.Info.SaveLocalOption();

                ClickCloseBtn( go );
                break;
        }
    }

    private void ClickShareBtn(GameObject go)
    {
        Core.Utils.AppLogger.Debug("FackbookSharePanel.ClickShareBtn");
        // FBShareCallback is passed in here, so the server request is made only through that
        // callback.
        Global.Platform.FBAuth.InitShareWithInfo(shareContent, FBShareCallback);
    }

    private void FBShareCallback()
    {
        Core.Utils.AppLogger.Debug("FackbookSharePanel.FBShareCallback");

        App.Net.FacebookPost.Req req = new App.Net.FacebookPost.Req();
        Core.Utils.Singleton<App.Net.ApiTrans>.Inst.PushSync(req, OnReqFackbookPost);
    }

    private void OnReqFackbookPost(string result, string reply, App.Net.ReqBase reqBase)
    {
        try
        {
            // Any result other than "success" is turned into an exception so the catch below shows
            // the error panel.
            if (result != "success")
                throw new System.Exception(result);

            Core.Utils.AppLogger.Debug("FackbookSharePanel.OnReqFackbookPost");

            App.Net.FacebookPost.Ack ack = Core.Utils.NJson.Decode<App.Net.FacebookPost.Ack>(reply);

            // Applies the gained value from the reply to the diamond asset and replaces the stored
            // post list, which SetDesc reads for its count.
            Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.gain.value);

            Global.Data.User.FbPost = ack.post;

            ClickCloseBtn(null);
        }
        catch (System.Exception e)
        {
            Global.Manager.UI.Panel.ShowErrorPanel(e);
        }
    }

    #region Enum
    public enum TYPE
    {
        PARTY_LV = 0,
        WEAPON = 1,
        GRADE = 2,
    }
    #endregion
}
