/*
 * Shows a two-page help text for pet mileage, with a next button that cycles the pages and a close
 * button that ends the panel. Init builds the node lookup and the page list only on its first
 * call, so a reused panel keeps them. Each Init still redraws the current page and rebinds both
 * buttons. descOrder is never reset, so reopening the panel shows the page last viewed.
 */
using System.Collections.Generic;
using UnityEngine;
using App.UI;
using DG.Tweening;
using TBL;
using TBL.Data;
using App;
using static Global;
using Core.Utils;
using App.Enum;



public class PetMileageInfoPanel : TSBasePanel
{
    Dictionary<string, UnityNode> nodes;

    /// <summary>
    /// One help page: a title for LBTitle and a body for LBDesMimic.
    /// </summary>
    class Page
    {
        public string title;
        public string description;
    }

    /// <summary>
    /// Index into pages of the page on screen.
    /// </summary>
    int descOrder = 0;
    List<Page> pages = new List<Page>();

    public override void Init (UI_PANEL panel, params object[] data)
    {
        base.Init (panel, data);

        if (null == nodes) {
            nodes = Global.Manager.UI.Util.GetAllChild (transform);
        }

        // The pages are filled only while the list is empty, so a repeated Init does not append
        // duplicate pages.
        if (0 == pages.Count) {
            var page1 = new Page ();
            page1.title = Global.Manager.UI.Util.UIText ("UI_PetPoint_8");
            // Each paragraph comes from its own UI text key, with a blank line between paragraphs.
            page1.description = Global.Manager.UI.Util.UIText ("UI_PetPoint_10") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_11") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_12") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_13") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_20");
            pages.Add (page1);

            var page2 = new Page ();
            page2.title = Global.Manager.UI.Util.UIText ("UI_PetPoint_14");
            page2.description = Global.Manager.UI.Util.UIText ("UI_PetPoint_15") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_16") + "\n\n"
            + Global.Manager.UI.Util.UIText ("UI_PetPoint_17");
            pages.Add (page2);
        }

        SetData ();
    }

    void SetData ()
    {
        SetPage ();
        SetClickEvent ();
    }

    public void NextDesc ()
    {
        descOrder += 1;
        // Wraps around: with two pages the index goes 0, 1, 0.
        if (descOrder >= pages.Count) {
            descOrder = 0;
        }
        SetPage ();

    }

    void SetPage ()
    {
        var page = pages [descOrder];
        nodes ["LBTitle"].Label.text = page.title;
        nodes ["LBDesMimic"].Label.text = page.description;
    }

    void SetClickEvent ()
    {
        // The handler list is cleared before Add so that each Init leaves only one handler;
        // stacked handlers would advance several pages per click.
        nodes ["GOCloseBtn"].GameObject.GetComponent<UIButton> ().onClick.Clear ();
        EventDelegate.Add (nodes ["GOCloseBtn"].GameObject.GetComponent<UIButton> ().onClick, OnClickCloseBtn);

        nodes ["GONextBtn"].GameObject.GetComponent<UIButton> ().onClick.Clear ();
        EventDelegate.Add (nodes ["GONextBtn"].GameObject.GetComponent<UIButton> ().onClick, NextDesc);
    }

    void OnClickCloseBtn ()
    {
        EndPanel ();
    }
}
