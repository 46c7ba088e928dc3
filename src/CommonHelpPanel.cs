/*
 * Pages through the help entries for the help table index passed in data[0]. Each page shows a
 * title, localized page text, an optional title icon and two prefabs loaded for that page. Init
 * releases the prefabs left from the previous opening, copies the table's pages into a local list
 * and shows the first page. The next button advances through the pages and wraps around. Each load
 * helper keeps its current instance and replaces it only when the page names a different prefab.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Enum;

public class CommonHelpPanel : TSBasePanel
{
    [SerializeField] private UIButton buttonClose;
    [SerializeField] private UIButton buttonNext;
    [SerializeField] private UILabel labelTitle;
    [SerializeField] private UILabel labelPageTitle;
    [SerializeField] private UILabel labelPageDesc;
    [SerializeField] private UISprite iconPageTitle;
    
    [SerializeField] private Transform imagePivot;
    [SerializeField] private Transform speechBubblesPivot;

    /// <summary>
    /// Counts first initialization. Handlers are added to the buttons only while it is 0, so
    /// reopening the panel does not add them again.
    /// </summary>
    int isInit = 0;
    int tableIdx;
    int descIdx;
        
    GameObject leftImageObj;
    GameObject leftSpeechBubblesPbj;

    List<TBL.Data.CHelp> pages = new List<TBL.Data.CHelp>();

    public CommonHelpPanel()
    {
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (this.isInit.Equals(0))
        {
            ++this.isInit;
            EventDelegate.Add(this.buttonClose.onClick, OnClickButtonClose);
            EventDelegate.Add(this.buttonNext.onClick, OnClickButtonNext);
        }

        if (null != this.leftImageObj)
        {
            Global.Manager.Resource.Release(leftImageObj, false);
        }

        if (null != this.leftSpeechBubblesPbj)
        {
            Global.Manager.Resource.Release(leftSpeechBubblesPbj, false);
        }

        // Clearing the references after release makes the load helpers load fresh prefabs for the
        // first page.
        leftImageObj = null;
        leftSpeechBubblesPbj = null;

        this.tableIdx = (int)data[0];
        this.pages.Clear();

        // The table list is copied, so clearing pages on the next Init leaves the table data
        // untouched.
        List<TBL.Data.CHelp> orignalPages = Core.Utils.Singleton<Table.Manager>.Inst.GenData.HelpPages[tableIdx];
        orignalPages.ForEach((i) => { pages.Add(i); });

        this.descIdx = 0;
        this.SetPage();
    }

    private void SetPage()
    {
        // SetPage needs pages to hold at least one entry for the chosen table index.
        TBL.Data.CHelp data = this.pages[descIdx];
        this.labelTitle.text = data.Title;
        this.labelPageTitle.text = Global.Manager.UI.Util.UIText(data.PageTitle);
        this.labelPageDesc.text = Global.Manager.UI.Util.UIText(data.PageDescription);

        // With an icon, the title label moves 44 units right, from -282 to -238, to leave room for
        // it.
        if (!string.IsNullOrEmpty(data.PageTitleIcon))
        {
            this.iconPageTitle.gameObject.SetActive(true);
            this.iconPageTitle.spriteName = data.PageTitleIcon;
            this.labelPageTitle.transform.localPosition = new Vector3(-238, 0, 0);
        }
        else
        {
            iconPageTitle.gameObject.SetActive(false);
            this.labelPageTitle.transform.localPosition = new Vector3(-282, 0, 0);
        }

        this.LoadLeftImagePrefab(data);
        this.LoadLeftSpeechBubblesPrefab(data);
    }

    private void LoadLeftImagePrefab(TBL.Data.CHelp data)
    {
        // The loaded object is renamed to its prefab name below. Consecutive pages that name the
        // same prefab therefore keep the existing instance instead of reloading it.
        if (null != this.leftImageObj && leftImageObj.name == data.LeftImagePrefab)
        {
            return;
        }

        // A replaced image is released before the next one is loaded.
        if (null != this.leftImageObj)
        {
            Global.Manager.Resource.Release(leftImageObj, false);
        }
        GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Help/Images/" + data.LeftImagePrefab, true);
        Global.Manager.UI.Util.SetChild(this.imagePivot.gameObject, obj, -1);

        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.name = data.LeftImagePrefab;

        this.leftImageObj = obj;
        this.leftImageObj.SetActive(true);
    }

    private void LoadLeftSpeechBubblesPrefab(TBL.Data.CHelp data)
    {
        // The same reuse-by-name rule as for the image applies here.
        if (null != this.leftSpeechBubblesPbj && leftSpeechBubblesPbj.name == data.LeftSpeechBubblePrefab)
        {
            return;
        }

        if (null != this.leftSpeechBubblesPbj)
        {
            Global.Manager.Resource.Release(leftSpeechBubblesPbj, false);
        }

        GameObject obj = Global.Manager.Resource.LoadUiResource("UI/Help/SpeechBubbles/" + data.LeftSpeechBubblePrefab, true);
        Global.Manager.UI.Util.SetChild(this.speechBubblesPivot.gameObject, obj, -1);

        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.name = data.LeftSpeechBubblePrefab;

        this.leftSpeechBubblesPbj = obj;
        this.leftSpeechBubblesPbj.SetActive(true);
    }

    private void OnClickButtonClose()
    {
        this.EndPanel();
    }

    private void OnClickButtonNext()
    {
        // Wraps to the first page. For example, with 3 pages, index 2 goes to 3 and resets to 0.
        if(++descIdx >= pages.Count)
        {
            descIdx = 0;
        }
        this.SetPage();
    }
}
