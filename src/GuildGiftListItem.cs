/*
 * Binds one inbox gift to a row. The gift's category picks one of two layouts, its state picks a
 * normal or a completed button, and its date gives a localized time. The parent list calls Init
 * for each row it fills and passes the callback that a button press sends the gift to.
 */
using System;
using UnityEngine;
using Core.Utils;
using App;
using TBL;
using TBL.Data;

public class GuildGiftListItem : MonoBehaviour
{
    [SerializeField] GameObject giftSet;
    [SerializeField] GameObject pointSet;
    [SerializeField] GameObject btnNormalSet;
    [SerializeField] GameObject btnCompleteSet;

    [SerializeField] UIButton buttonGetReward;

    [SerializeField] UILabel labelDesc;
    [SerializeField] UILabel labelTime;

    int isInit = 0;

    App.Net.InBox contents = null;
    System.Action<App.Net.InBox> onClick = null;

    /// <summary>
    /// The button handler is attached once, but the callback and the gift are replaced on every
    /// call, because the list binds the same row to other entries.
    /// </summary>
    public void Init(App.Net.InBox item, System.Action<App.Net.InBox> cb = null)
    {
        if (this.isInit.Equals(0))
        {
            this.isInit = 1;
            this.InitEvents();
        }

        this.onClick = cb;
        this.contents = item;

        this.SetData();
    }

    void SetData()
    {
        // State 1 shows the normal button set and state 2 the completed one; any other value hides
        // both.
        btnNormalSet.SetActive(contents.state.Equals(1));
        btnCompleteSet.SetActive(contents.state.Equals(2));

        giftSet.SetActive(contents.category.Equals(15) ? true : false);
        pointSet.SetActive(contents.category.Equals(16) ? true : false);

        // A category other than 15 or 16 keeps whatever description text the row last had.
        switch (contents.category)
        {
            case 15:
                labelDesc.text = Global.Manager.UI.Util.UIText("UI_GUILD_PRESENT_002");
                break;
            case 16:
                labelDesc.text = Global.Manager.UI.Util.UIText("UI_GUILD_PRESENT_004");
                break;
        }

        DateTime presentTieme = Global.Utils.ToLocalTime(contents.date);
        labelTime.text = Global.Manager.UI.Util.ConvertTimeToLang(Global.Utils.ToLocalTime(), presentTieme, true);
    }

    void InitEvents()
    {
        EventDelegate.Add(this.buttonGetReward.onClick, this.OnClickButton);
    }

    void OnClickButton()
    {
        // A gift already in state 2 ignores presses, so this row does not send a second accept
        // request for it.
        if (contents.state.Equals(2)) { return; }

        if (this.onClick != null)
        {
            this.onClick(contents);
        }
    }
}
