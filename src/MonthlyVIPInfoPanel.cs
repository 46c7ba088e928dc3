/*
 * Shows the rewards of one box from the ArmsBoxDesc table, with the box id passed as the first
 * Init argument. Init builds the node map and wires both close buttons once, resets the id, and
 * closes the panel when no positive id is given. SetData sets the box atlas, picks a bonus sprite
 * for three specific ids, fills six reward slots and clears the party bonus label.
 */
using UnityEngine;
using App;
using App.UI;
using TBL;
using TBL.Data;
using System.Collections.Generic;
using Core.Utils;

public class MonthlyVIPInfoPanel : TSBasePanel
{
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// Box id read from the first Init argument; it selects the ArmsBoxDesc row.
    /// </summary>
    int boxId = 0;
    int collectCount;


    public MonthlyVIPInfoPanel()
    {

    }

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(this.transform);            
            SetClickEvent();
        }

        boxId = 0;
        collectCount = 0;

        // data[0] is unboxed with an int cast, so it must be a boxed int. A missing or
        // non-positive id ends the panel before SetData.
        if (data.Length > 0) { boxId = (int)data[0]; }
        if (boxId <= 0)
        {
            this.EndPanel();
            return;
        }

        SetData();
    }    

    void SetData()
    {        
        CArmsBoxDesc desc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxId];

        nodes["SPBoxIcon"].Sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get(desc.ItemAtlas);

        // Other ids keep whatever sprite name the icon already had.
        if (boxId == 20003) { nodes["SPBoxIcon"].Sprite.spriteName = "icon_gigan_03_bonus"; }
        else if (boxId == 20002) { nodes["SPBoxIcon"].Sprite.spriteName = "icon_gigan_02_bonus"; }
        else if (boxId == 1002004) { nodes["SPBoxIcon"].Sprite.spriteName = "icon_gigan_07_bonus"; }

        SetRewardList(desc);

        nodes["LBPartyBonusInfo"].Label.text = string.Empty;
    }

    void SetRewardList(CArmsBoxDesc desc)
    {
        // Six slots named "1" to "6". Slots at or past ItemDesc1Length are hidden, so a length of
        // 4 hides slots 5 and 6.
        for (int i = 0; i < 6; i++)
        {
            string tag = (i + 1).ToString();

            GameObject rewardRoot = nodes["GOInBoxInfo"].GameObject.transform.Find(tag).gameObject;

            if (desc.ItemDesc1Length <= i)
            {
                SetRewardItem(rewardRoot, string.Empty,string.Empty, string.Empty);
            }
            else
            {
                SetRewardItem(rewardRoot, desc.ItemAtlas, desc.ItemIcon(i), desc.ItemDesc1(i));
            }
        }
    }

    void SetRewardItem(GameObject go, string atlas, string iconName, string rewardTxt)
    {
        UISprite IconSprite = go.transform.Find("Icon").GetComponent<UISprite>();
        UILabel rewardLabel = go.transform.Find("Label").GetComponent<UILabel>();
        UISprite BoxIconSprite = go.transform.Find("BoxIcon").GetComponent<UISprite>();

        // Empty reward text hides the icon, label and box icon. Otherwise the icon and label are
        // shown and the box icon stays hidden.
        if (rewardTxt == string.Empty)
        {
            IconSprite.gameObject.SetActive(false);
            rewardLabel.gameObject.SetActive(false);
            BoxIconSprite.gameObject.SetActive(false);
            return;
        }
        else
        {
            IconSprite.gameObject.SetActive(true);
            rewardLabel.gameObject.SetActive(true);
            BoxIconSprite.gameObject.SetActive(false);

            IconSprite.spriteName = iconName;
            rewardLabel.text = rewardTxt;

        }
    }

    /// <summary>
    /// Each onClick list is cleared before adding, so OnClickCloseBtn is the only handler; Init
    /// calls this once, when the nodes are first built.
    /// </summary>
    void SetClickEvent()
    {
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOBottomBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);
    }

    void OnClickCloseBtn()
    {
        EndPanel();
    }
}
