/*
 * Shows a help panel that pages through a fixed list of two pages. Each page sets one icon sprite,
 * a title and a description, the last two looked up from localization keys. Init caches the
 * panel's named child nodes on its first call, then shows the page at descOrder and wires the
 * close and next buttons. The next button moves to the following page and wraps back to the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using TBL;
using TBL.Data;

using Core;
using Core.BigInt;
using Core.Utils;

using App;
using App.UI;
using App.Enum;
using App.Net;

using static Global;


public class PetInfoPanel : TSBasePanel
{
    /// <summary>
    /// Child nodes keyed by name, fetched only on the first Init; SetPage and SetClickEvent index
    /// them by fixed names and fail if a name is missing.
    /// </summary>
    Dictionary<string, UnityNode> nodes;
    /// <summary>
    /// Index into pages; Init does not reset it, so a reused instance shows whichever page was
    /// current.
    /// </summary>
    int descOrder;

    List<Page> pages = new List<Page>()
    {
        new Page()
        {
            iconName = "icon_go_pet01",
            titleLocalizationKey = "UI_Pet",
            descLocalizationKey = "UI_Pet_Help_Description1",
        },
        new Page()
        {
            iconName = "icon_pet_food_01",
            titleLocalizationKey = "Pet_Food",
            descLocalizationKey = "UI_Pet_Help_Description2",
        },
    };

    class Page
    {
        public string iconName;
        public string titleLocalizationKey;
        public string descLocalizationKey;
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        if (nodes == null)
            nodes = Global.Manager.UI.Util.GetAllChild(transform);

        SetData();
    }


    void SetData()
    {
        SetPage();
        SetClickEvent();
    }

    public void NextDesc()
    {
        // With two pages, index 1 goes to 2, which equals pages.Count, so it wraps to 0.
        ++descOrder;
        if (descOrder >= pages.Count)
        {
            descOrder = 0;
        }

        SetPage();
    }

    private void SetPage()
    {
        var page = pages[descOrder];

        nodes["SPIcon"].Sprite.spriteName = page.iconName;
        nodes["LBTitle"].Label.text = Global.Manager.UI.Util.UIText(page.titleLocalizationKey);
        nodes["LBDesMimic"].Label.text = Global.Manager.UI.Util.UIText(page.descLocalizationKey);
    }

    void SetClickEvent()
    {
        // Clearing first keeps repeated Init calls from stacking handlers, so one click runs
        // OnClickCloseBtn once.
        nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GOCloseBtn"].GameObject.GetComponent<UIButton>().onClick, OnClickCloseBtn);

        nodes["GONextBtn"].GameObject.GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(nodes["GONextBtn"].GameObject.GetComponent<UIButton>().onClick, NextDesc);
    }

    void OnClickCloseBtn()
    {
        EndPanel();
    }

}
