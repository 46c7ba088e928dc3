/*
 * Builds a scrollable list of weapon box icons from the arms shop table, one icon per table entry,
 * and opens a purchase info panel when a box's button is clicked. Init prepares two maps before
 * filling the list. On first use it creates them; on later calls it releases the previously
 * created icons and recreates the maps, so each fill starts empty. SetBoxItem records each
 * clickable button against its box ID in btnInfo, and ClickBuyBtn reads that map to pass the ID to
 * the panel. FinishScrollView runs when scrolling stops and pins short lists to the top.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static Global;
using Enum = App.Enum;
using Core.Utils;
using TBL;
using TBL.Data;
using App.Net;
using Core.BigInt;

public class WeaponShop
{
	GameObject parent;

	private Transform grid;
	private Transform panel;

	/// <summary>
	/// Box ID to the icon object created for it, kept so those icons can be released on the next
	/// Init.
	/// </summary>
	private Dictionary<int, GameObject> boxIcons = null;

	/// <summary>
	/// Maps each clickable button object to the box ID it stands for; filled in SetBoxItem and read
	/// in ClickBuyBtn.
	/// </summary>
	Dictionary<GameObject, int> btnInfo = null;

	public WeaponShop(GameObject parent)
	{
		this.parent = parent;
		this.panel = parent.transform.Find("ShopListGrp").Find("ListGrp");
		this.grid = this.panel.Find("ListGrid");
	}

	public void Init()
	{
		if (this.boxIcons == null) {
			this.ResetInfo();
		} else {
			this.ColorIcon();
		}
		// Assigning rather than adding the handler means repeated Init calls leave exactly one
		// scroll-stop callback.
		this.panel.GetComponent<UIScrollView>().onStoppedMoving = new UIScrollView.OnDragNotification(this.FinishScrollView);

		this.SetBoxList();
	}


	public void DisActive() {
		parent.SetActive(false);
	}

	public void OnActive() {
		parent.SetActive(true);
	}

	private void ResetInfo()
	{
		this.boxIcons = new Dictionary<int, GameObject>();
		this.btnInfo = new Dictionary<GameObject, int>();
	}

	private void SetBoxList() {
		foreach (KeyValuePair<int, CArmsShop> data in Singleton<Table.Manager>.Inst.Reader.ArmsShop) {
			SetBoxItem(data.Value.BoxID);
		}

		// Reposition lays out the newly added children in grid order once all icons exist.
		this.grid.GetComponent<UIGrid>().Reposition();
	}

    private void SetBoxItem(int boxIdx)
    {
        GameObject obj = Manager.Resource.LoadUiResource("UI/Shop/ItemBoxIcon");
        Manager.UI.Util.SetChild(grid.gameObject, obj);

        UILabel title = obj.transform.Find("Title").GetComponent<UILabel>();

        UISprite bgUp = obj.transform.Find("BgGrp/Bg").GetComponent<UISprite>();
        UISprite bgDown = obj.transform.Find("BgGrp/InBg").GetComponent<UISprite>();
        UISprite boxIcon = obj.transform.Find("ItemBoxGrp/BoxIcon").GetComponent<UISprite>();

        Transform btnGrp = obj.transform.Find("BtnGrp");
        GameObject btnInfo = btnGrp.Find("InfoBtnGrp").gameObject;
        GameObject btnBuy = btnGrp.Find("BuyBtnGrp").gameObject;
        GameObject btnCantBuy = btnGrp.Find("CantBuyBtnGrp").gameObject;

        CArmsBoxDesc desc = Singleton<Table.Manager>.Inst.GenData.ArmsBoxDesc[boxIdx];
        title.text = desc.Name;
		bgUp.color = Manager.UI.Util.ConvertColor(desc.IconBackBgColor);
		bgDown.color = Manager.UI.Util.ConvertColor(desc.IconInBgColor);
        boxIcon.spriteName = desc.IconSprite;

        CArmsShop info = GetShopInfo(boxIdx);

        // The user's balance in the asset kind given by SellType decides which button is shown. A
        // balance equal to the price counts as affordable, so 500 against a price of 500 shows the
        // buy button.
        if (Data.User.Assets[(App.Enum.ASSET)info.SellType].Value >= info.Price)
        {
            btnBuy.transform.Find("Title").GetComponent<UILabel>().text = Manager.UI.Util.UIText("UI_ArmShop_004");
            btnBuy.transform.Find("Label").GetComponent<UILabel>().text =  Core.BigInt.BigInteger.ToDisplay(info.Price);
                btnBuy.SetActive(true);
                btnCantBuy.SetActive(false);

                // Only an affordable box registers its buy button; the cannot-buy button gets no
                // click handler.
                this.btnInfo.Add(btnBuy, boxIdx);
                UIEventListener.Get(btnBuy).onClick = this.ClickBuyBtn;
        }
        else
        {
            btnCantBuy.transform.Find("Title").GetComponent<UILabel>().text = Manager.UI.Util.UIText("UI_ArmShop_004");
            btnCantBuy.transform.Find("Label").GetComponent<UILabel>().text = Core.BigInt.BigInteger.ToDisplay(info.Price);
            btnBuy.SetActive(false);
                btnCantBuy.SetActive(true);
        }

        this.btnInfo.Add(btnInfo, boxIdx);
        UIEventListener.Get(btnInfo).onClick = this.ClickBuyBtn;

        // Dictionary.Add throws if two shop entries share a BoxID, because each box ID can hold
        // only one icon.
        this.boxIcons.Add(boxIdx, obj);
    }

    

	/// <summary>
	/// Releases every icon from the previous fill, then replaces both maps with empty ones so
	/// SetBoxList can add the same keys again.
	/// </summary>
	void ColorIcon() {
		foreach (KeyValuePair<int, GameObject> obj in this.boxIcons) {
			Manager.Resource.Release(obj.Value);
		}

		this.ResetInfo();
	}

    // Color Index는 32-bit값
    private Color32 ConvertColor(string str) {
        // Expects four comma-separated integers, so "255,128,0,255" gives Color32(255,128,0,255).
        // In an unchecked context the byte casts keep only the low 8 bits, so 300 becomes 44.
        // Fewer than four parts throws IndexOutOfRangeException, and non-numeric parts throw
        // FormatException.
        string[] str1 = str.Split(',');

        // R,G,B,A 순서로 구성되어 있다
        Color32 color = new Color32(
            (byte)Convert.ToInt32(str1[0]), 
            (byte)Convert.ToInt32(str1[1]), 
            (byte)Convert.ToInt32(str1[2]), 
            (byte)Convert.ToInt32(str1[3])
        );

        return color;
    }

    /// <summary>
    /// Linear scan of the shop table that returns the first entry whose BoxID matches, or
    /// CArmsShop's default value when none does.
    /// </summary>
    private CArmsShop GetShopInfo(int idx) {
		foreach (KeyValuePair<int, CArmsShop> data in Singleton<Table.Manager>.Inst.Reader.ArmsShop) {
			if (data.Value.BoxID == idx) {
				return data.Value;
			}
		}

		return default(CArmsShop);
	}

    void ClickBuyBtn(GameObject go) {
        Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.BUY_ITEM_INFO_PNAEL, new object[]{ this.btnInfo[go] });
    }

    void FinishScrollView()
    {
        // Content height is cell height times child count. For example, 3 icons at 150 each give
        // 450, which is shorter than a view with a clip height of 600.
        float height = (this.grid.GetComponent<UIGrid>().cellHeight * this.grid.childCount);
        float panelHeight = this.panel.transform.GetComponent<UIPanel>().baseClipRegion.w;

        if (height < panelHeight)
        {
            // Moving the panel and its clip offset back to zero together snaps the short list to
            // its starting position, so it cannot be left scrolled part way.
            this.panel.transform.localPosition = new Vector3(0, 0, 0);
            this.panel.transform.GetComponent<UIPanel>().clipOffset = new Vector2(0, 0);
        }
    }
}
