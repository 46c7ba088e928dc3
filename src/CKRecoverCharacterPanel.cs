/*
 * Shows one kingdom character with its HP and offers to cure it for gems or by watching an ad, or
 * to jump to the gem shop. Init expects the character index in data[0]. SetData reads HP from the
 * user's kingdom characters and the cost from the flat Kingdom_Heal_Cost constant. A cure sends
 * KingdomCureCharacter with the gem count, which is 0 for the ad route. On success it updates gems
 * and local character data, animates the bar, refreshes an open party panel and closes itself
 * after two seconds.
 */
using System.Collections.Generic;
using App.Enum;
using static App.Net.Kingdom;
using App.UI;
using Core.BigInt;
using Core.Utils;
using DG.Tweening;
using Table;
using TBL.Data;
using UnityEngine;

public class CKRecoverCharacterPanel : TSBasePanel
{
	[SerializeField] private UIButton buttonClose;
	[SerializeField] private UIButton buttonGoGemShop;
	[SerializeField] private UIButton buttonRecoverByWatchingVideo;
	[SerializeField] private UIButton buttonRecoverByGems;
	[SerializeField] private UISprite iconCharacter;
	[SerializeField] private UILabel labelUserGems;
	[SerializeField] private UILabel labelCharacterGrade;
	[SerializeField] private UILabel labelCostGems;
	[SerializeField] private UIProgressBar hpBar;
	[SerializeField] private GameObject shiningAnimObj;
	[SerializeField] private GameObject buttonRecoverByGemsCoverObj;
	/// <summary>
	/// 0 until the first Init wires the buttons, then 1, so handlers are added only once while the
	/// panel is reused.
	/// </summary>
	private int isInit;
	private int charIdx;
	private int cost;
	/// <summary>
	/// HP ratio of the shown character; at 1 or more, both cure buttons do nothing.
	/// </summary>
	private float hpValue;
	public override void Init(UI_PANEL panel, params object[] data)
	{
		base.Init(panel, data);
		if (Global.Data.User.KingdomInfo == null)
		{
			base.EndPanel();
		}
		if (this.isInit.Equals(0))
		{
			this.isInit = 1;
			this.SetEvents();
		}
		// Cancels a pending auto-close left by an earlier cure, so a reopened panel is not closed
		// by it.
		base.CancelInvoke("OnClickButtonClose");
		this.charIdx = (int)data[0];
		this.SetData();
	}
	private void SetData()
	{
		this.shiningAnimObj.SetActive(false);
		this.labelUserGems.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
		this.labelCharacterGrade.text = Global.Manager.UI.Data.Unit[this.charIdx].Base.Grade.ToString();
		List<App.Net.Kingdom.Character> kingdomCharacters = Global.Data.User.KingdomCharacters;
		if (kingdomCharacters != null)
		{
			for (int i = 0; i < kingdomCharacters.Count; i++)
			{
				if (kingdomCharacters[i].idx == this.charIdx)
				{
					// If no kingdom entry matches, hpValue keeps its previous value.
					this.hpValue = kingdomCharacters[i].hpRatio;
					break;
				}
			}
		}
		this.hpBar.value = this.hpValue;
		this.iconCharacter.spriteName = Global.Manager.UI.Util.GetCharcterIcon(this.charIdx, this.hpValue <= 0f);
		this.cost = this.CalculateCost();
		this.labelCostGems.text = this.cost.ToString();
		// The cover blocks the gem button when the cost exceeds the user's diamonds, compared as
		// BigInteger.
		this.buttonRecoverByGemsCoverObj.SetActive((BigInteger)this.cost > Global.Data.User.Assets[ASSET.DIAMOND].Value);
	}
	private int CalculateCost()
	{
		return (int)Singleton<Table.Manager>.Inst.Reader.CONST["Kingdom_Heal_Cost"].Value;
	}
	private void OnCompleteRecoverCharacter()
	{
		this.labelUserGems.text = Global.Data.User.Assets[ASSET.DIAMOND].Value.ToString("n0");
		this.iconCharacter.spriteName = Global.Manager.UI.Util.GetCharcterIcon(this.charIdx, false);
		this.hpValue = 1f;
		this.UpdateHpBar();
		this.buttonRecoverByGemsCoverObj.SetActive((BigInteger)this.cost > Global.Data.User.Assets[ASSET.DIAMOND].Value);
	}
	private void UpdateHpBar()
	{
		// The temporary child's scale is tweened from the current bar value to hpValue over 0.4
		// seconds and acts only as a timer. When the tween completes, the bar jumps to hpValue,
		// the shine appears and the child is destroyed.
		GameObject temp = new GameObject();
		temp.transform.SetParent(this.hpBar.transform);
		temp.transform.localScale = UnityEngine.Vector3.one * this.hpBar.value;
		temp.transform.DOScale(this.hpValue, 0.4f).OnComplete(delegate
		{
			this.shiningAnimObj.SetActive(true);
			this.hpBar.value = this.hpValue;
			UnityEngine.Object.DestroyObject(temp);
		});
	}
	private void ReqKingdomCureCharacter(bool isByWatchingVideo = false)
	{
		Global.Manager.UI.Panel.ShowSmallConnectingPanel();
		int diaCount = this.cost;
		if (isByWatchingVideo)
		{
			// The ad route sends a gem count of 0.
			diaCount = 0;
		}
		App.Net.KingdomCureCharacter.Req req = new App.Net.KingdomCureCharacter.Req
		{
			idx = this.charIdx,
			diaCount = diaCount
		};
		Core.Utils.Singleton<App.Net.ApiTrans>.Inst.Push(req, delegate(string result, string reply, App.Net.ReqBase reqBase)
		{
			if (result == "success")
			{
				App.Net.KingdomCureCharacter.Ack ack = Core.Utils.NJson.Decode<App.Net.KingdomCureCharacter.Ack>(reply);
				// The gem balance is taken from the server's remaining value when present;
				// otherwise it is left unchanged.
				if (ack.remain != null)
				{
					Global.Data.User.Assets[App.Enum.ASSET.DIAMOND].SetCost(ack.remain.value);
				}
				Global.Data.User.RecoverKingdomCharacter(this.charIdx);
				this.OnCompleteRecoverCharacter();
				// An open party panel redraws its cells so the cured character loses its dead
				// state.
				UnityEngine.GameObject panelEnabled = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.CK_PARTY_PANEL);
				if (null != panelEnabled)
				{
					panelEnabled.GetComponent<CKPartyListPanel>().ResetCharList();
				}
				this.WaitAndClose();
			}
			else
			{
				// On failure the result string is used as the UI text key for the popup body.
				Global.Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[]
				{
					Global.Manager.UI.Util.UIText("UI_ETC_140"),
					Global.Manager.UI.Util.UIText(result)
				});
			}
			// The connecting indicator is closed on both outcomes.
			Global.Manager.UI.Panel.EndSmallConnectingPanel();
		});
	}
	private void WaitAndClose()
	{
		base.Invoke("OnClickButtonClose", 2f);
	}
	private void SetEvents()
	{
		EventDelegate.Add(this.buttonClose.onClick, new EventDelegate.Callback(this.OnClickButtonClose));
		EventDelegate.Add(this.buttonGoGemShop.onClick, new EventDelegate.Callback(this.OnClickButtonGoGemShop));
		EventDelegate.Add(this.buttonRecoverByWatchingVideo.onClick, new EventDelegate.Callback(this.OnClickButtonRecoverByWatchingVideo));
		EventDelegate.Add(this.buttonRecoverByGems.onClick, new EventDelegate.Callback(this.OnClickButtonRecoverByGems));
	}
	private void OnClickButtonClose()
	{
		base.CancelInvoke("OnClickButtonClose");
		base.EndPanel();
	}
	private void OnClickButtonGoGemShop()
	{
		// Closes the kingdom panel and all sub panels before opening the shop.
		UnityEngine.GameObject panelEnabled = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.CK_PANEL);
		if (null != panelEnabled)
		{
			panelEnabled.GetComponent<CKPanel>().OnClickCloseBtn();
		}
		Global.Manager.UI.Panel.CloseAllSubPanel();
		Global.Manager.UI.Panel.ShowPanel(UI_PANEL.SHOP_PANEL, new object[]
		{
			2
		});
	}
	private void OnClickButtonRecoverByWatchingVideo()
	{
		if (this.hpValue >= 1f)
		{
			return;
		}
		UnityEngine.GameObject panelEnabled = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.CK_PANEL);
		if (null != panelEnabled)
		{
			// The cure request is sent only through the ad callback the kingdom panel invokes; if
			// that panel is not open, nothing happens.
			panelEnabled.GetComponent<CKPanel>().ShowAds(new System.Action(this.ReqKingdomCureCharacterByWatchingVideo));
		}
	}
	private void ReqKingdomCureCharacterByWatchingVideo()
	{
		this.ReqKingdomCureCharacter(true);
	}
	private void OnClickButtonRecoverByGems()
	{
		if (this.hpValue >= 1f)
		{
			return;
		}
		// The affordability check behind the cover is repeated here, comparing cost and balance
		// again at click time.
		if ((BigInteger)this.cost > Global.Data.User.Assets[ASSET.DIAMOND].Value)
		{
			return;
		}
		this.ReqKingdomCureCharacter(false);
	}
}
