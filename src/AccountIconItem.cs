using System.Collections.Generic;
using UnityEngine;
using TBL.Data;

/// <summary>
/// One account icon on the account info page: the icon of an account level row, greyed out until
/// the party level reaches it, with a bubble naming the level that unlocks it.
/// </summary>
public class AccountIconItem : MonoBehaviour
{
    private Dictionary<string, App.UI.UnityNode> nodes;

    /// <summary>
    /// An empty row (no table data) leaves the slot blank.
    /// </summary>
    public void Init(CAccountLv item)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
        }

        SetActiveBubble(false);

        if (item.ByteBuffer == null)
        {
            nodes["GOIconGrp"].GameObject.SetActive(false);
            return;
        }

        nodes["GOIconGrp"].GameObject.SetActive(true);
        nodes["SPIcon"].Sprite.spriteName = item.IconName;
        nodes["SPBg"].Sprite.spriteName = item.BGStyle;
        nodes["GOLockGrp"].GameObject.SetActive(Global.Data.User.PartyLv < item.AccountLevel);
        nodes["LBBubble"].Label.text = "Lv." + item.AccountLevel;
    }

    public void SetActiveBubble(bool isActive)
    {
        nodes["GOBubbleGrp"].GameObject.SetActive(isActive);
    }
}
