/*
 * Shows a two-page help text for myth weapons. Each page pairs a title key with a body key, and
 * both are resolved through UIText. The page list is built on the first Init. The close button and
 * the next button are wired on every Init. descIndex is never reset, so reopening the panel shows
 * the last page viewed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MythWeaponHelpPanel : TSBasePanel
{
    List<Description> transDesc;
    private int descIndex = 0;
    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);
        if(transDesc == null)
        {
            transDesc = new List<Description>();
            Description item1 = new Description()
            {
                item1 = "UI_ArmsMyth_11",
                item2 = "UI_ArmsMyth_12"
            };
            transDesc.Add(item1);
            Description item2 = new Description()
            {
                item1 = "UI_ArmsMyth_13",
                item2 = "UI_ArmsMyth_14"
            };
            transDesc.Add(item2);
        }
        SetUis();
        SetTransDesc();
    }

    private void SetUis()
    {
        UIEventListener.Get(mainPanel.transform.Find("BtnGrp/GOCloseBtn").gameObject).onClick = ClickCloseBtn;
        UIEventListener.Get(mainPanel.transform.Find("ContentGrp/DescGrp/InfoGrp/GOInfoContentNextBtnGrp").gameObject).onClick = NextDesc;
    }

    public void NextDesc(GameObject go)
    {
        // Pre-increments and wraps, so with two pages the index goes 0, 1, 0, and so on.
        if ((++descIndex) >= transDesc.Count)
        {
            descIndex = 0;
        }
        SetTransDesc();
    }

    private void SetTransDesc()
    {
        Description item = transDesc[descIndex];
        mainPanel.transform.Find("Title/Label").GetComponent<UILabel>().text =
            Global.Manager.UI.Util.UIText(item.item1);
        mainPanel.transform.Find("ContentGrp/DescGrp/InfoGrp/LBInfoContent").GetComponent<UILabel>().text =
            Global.Manager.UI.Util.UIText(item.item2);
    }

    /// <summary>
    /// item1 holds the title text key and item2 holds the body text key.
    /// </summary>
    public class Description
    {
        public string item1;
        public string item2;
    }
}
