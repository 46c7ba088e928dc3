/*
 * Fills one shop tile and opens the character and weapon shop from its buy button. Init caches the
 * child nodes and the tile's original colors on first use. It then treats index 999 as a box tile
 * and any other value as a character ID. Box tiles get fixed colors and a text title; character
 * tiles restore the cached colors and read their name and image from the Character table, so a
 * reused tile can switch cleanly between the two.
 */
using static Global;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class CharShopItem : MonoBehaviour
{
	private int charIdx;

	private bool isBox;

	private Dictionary<string, App.UI.UnityNode> nodes;

	private Color originalColorInBg;

	private Color originalColorBg;

	private Color originalFocusEffect;

	public void Init(int charIdx)
	{
		if (nodes == null)
		{
			nodes = Global.Manager.UI.Util.GetAllChild(base.transform);
			// Captured once, before any box coloring is applied, so they keep the tile's starting
			// colors.
			originalColorBg = nodes["GOBg"].Sprite.color;
			originalColorInBg = nodes["GOInBg"].Sprite.color;
			originalFocusEffect = nodes["GOFlash"].Sprite.color;
		}
		this.charIdx = charIdx;
		if (charIdx == 999)
		{
			isBox = true;
		}
		else
		{
			isBox = false;
		}
		SetData();
	}

	public void SetData()
	{
		if (isBox)
		{
			SetBoxItem();
		}
		else
		{
			SetCharItem();
		}
		// Cleared before adding, so repeated SetData calls leave one handler on the button.
		nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick.Clear();
		EventDelegate.Add(nodes["GOBuyBtnGrp"].GameObject.GetComponent<UIButton>().onClick, OnClickBtn);
	}

	private void SetCharItem()
	{
		nodes["GOBoxIcon"].GameObject.SetActive(value: false);
		nodes["GOCharacterIcon"].GameObject.SetActive(value: true);
		nodes["GOBg"].Sprite.color = originalColorBg;
		nodes["GOInBg"].Sprite.color = originalColorInBg;
		nodes["GOFlash"].Sprite.color = originalFocusEffect;
		CCharacter cCharacter = Core.Utils.Singleton<Table.Manager>.Inst.Reader.Character[charIdx];
		nodes["GOTitle"].Label.text = cCharacter.Name;
		nodes["GOCharacterIcon"].Sprite.spriteName = cCharacter.SaleImg;
	}

	private void SetBoxItem()
	{
		nodes["GOBoxIcon"].GameObject.SetActive(value: true);
		nodes["GOCharacterIcon"].GameObject.SetActive(value: false);
		nodes["GOBg"].Sprite.color = Global.Manager.UI.Util.ConvertColor("255,156,0,255");
		nodes["GOInBg"].Sprite.color = Global.Manager.UI.Util.ConvertColor("243,178,0,255");
		nodes["GOFlash"].Sprite.color = Global.Manager.UI.Util.ConvertColor("255,252,0,97");
		nodes["GOTitle"].Label.text = Global.Manager.UI.Util.UIText("UI_ETC_292");
	}

	private void OnClickBtn()
	{
		GameObject gameObject = Global.Manager.UI.Panel.LoadPanel(App.Enum.UI_PANEL.SHOP_PANEL);
		// The stored index is passed on unchanged, including 999 for the box tile.
		gameObject.GetComponent<ShopPanel>().ShowCharWeaponShop(charIdx);
	}
}
