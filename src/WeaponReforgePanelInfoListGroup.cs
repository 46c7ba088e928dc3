/*
 * Toggles a tweened list that names each option in the enabled reforge panel's ReforgeList. OpenUI
 * fills the labels in list order and plays the tweens forward or back depending on the container's
 * scale, and HideUI only plays them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App;
using App.UI;
using App.Enum;
using TBL.Data;

public class WeaponReforgePanelInfoListGroup : MonoBehaviour {
	[SerializeField] private GameObject	animContainer = null;
	[SerializeField] private UIGrid		itemGrid = null;
	[SerializeField] private UILabel[]	labels = null;
	[SerializeField] private UIButton	colliderButton = null;

	private UITweener[] openAnims;

	public void OpenUI() {

		// The first call caches the tweeners and hooks the background button to HideUI; HideUI
		// does the same, so either may run first.
		if (openAnims == null) {
			openAnims = this.animContainer.GetComponentsInChildren<UITweener>();
			EventDelegate.Add(this.colliderButton.onClick, this.HideUI);
		}

		// 순서를 가져와야 한다..
		UnityEngine.GameObject panel = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.WEAPON_REFORGE_PANEL);
		if (panel != null) {
			List<CArmsPassive> optionData = panel.GetComponent<WeaponReforgePanel>().ReforgeList;

			for (int i = 0; i < this.labels.Length; ++i) {
				var label = this.labels[i];
				if (i < optionData.Count) {
					label.gameObject.SetActive(true);

					string nameText = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.StatsName[(STAT_TARGET)optionData[i].Target][(STATS)optionData[i].Type]);

					// EquipPossess 1 takes the UI_Arm_03 prefix and any other value takes
					// UI_Arm_04; labels past the end of the list are hidden.
					if (optionData[i].EquipPossess == 1){
						label.text = string.Format("[{0}] {1}", Global.Manager.UI.Util.UIText("UI_Arm_03"), nameText);
					}
					else{
						label.text = string.Format("[{0}] {1}", Global.Manager.UI.Util.UIText("UI_Arm_04"), nameText);
					}
				}
				else {
					label.gameObject.SetActive(false);
				}
			}
		}



		// 오픈 or 클로즈
		if(this.animContainer.transform.localScale.x > 0f) {
			this.openAnims.ForEach(i => i.PlayReverse());
		}else {
			this.openAnims.ForEach(i => i.PlayForward());
		}
		this.itemGrid.Reposition();
	}

	public void HideUI() {
		if (openAnims == null) {
			openAnims = this.animContainer.GetComponentsInChildren<UITweener>();
			EventDelegate.Add(this.colliderButton.onClick, this.HideUI);
		}

		if(this.animContainer.transform.localScale.x > 0f) {
			this.openAnims.ForEach(i => i.PlayReverse());
		}
	}
}
