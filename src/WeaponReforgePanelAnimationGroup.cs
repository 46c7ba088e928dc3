/*
 * Drives a Spine slot-machine animation for the reforge panel. Init builds slot names from the
 * enabled WEAPON_REFORGE_PANEL's ReforgeList, picks a random answer slot and plays the "set" pose.
 * PlayAnimation(int, bool) queues "start" and then a win or lose clip on both skeletons. The back
 * skeleton's slot events fill each label with either the answer or the next name in rotation, and
 * its completion of the win or lose clip calls the callback given to Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using App.UI;
using App.Enum;
using TBL.Data;

public class WeaponReforgePanelAnimationGroup : MonoBehaviour {
	//----------------------------------------------------//
	//	inspector code
	//----------------------------------------------------//
	[SerializeField] GameObject				slotMachineGroup	= null;
	[SerializeField] Spine.Unity.SkeletonAnimation	animBack		= null;
	[SerializeField] Spine.Unity.SkeletonAnimation	animFront		= null;
	[SerializeField] UILabel[]				labels				= null;


	//----------------------------------------------------//
	//	instance variables
	//----------------------------------------------------//
	private int isInit;
    protected Spine.AnimationState.TrackEntryDelegate  animComplete;
	protected Spine.AnimationState.TrackEntryEventDelegate  animEvent;
	/// <summary>
	/// Rotating index into strList for the labels that do not get the answer; it wraps to 0 at the
	/// end.
	/// </summary>
	int				strListFlag = 0;
	/// <summary>
	/// 1 to 3, from Random.Range(0, 3) + 1 with its exclusive upper bound; it picks the clip suffix
	/// and which label gets the answer.
	/// </summary>
	int				answerSlot = 0;
	string			answer;
	string			animName;
	List<string>	strList	= new List<string>();
	Action			onCompleteSlotAnimation;

	//----------------------------------------------------//
	//	public methods
	//----------------------------------------------------//
	public void Init(Action callback=null) {
		// Handlers attach once and only to animBack, so only back-skeleton events and completions
		// reach OnEvent and OnComplete.
		if (this.isInit.Equals(0)) {
			this.isInit = 1;

			this.animComplete = new Spine.AnimationState.TrackEntryDelegate(this.OnComplete);
			this.animEvent = new Spine.AnimationState.TrackEntryEventDelegate(this.OnEvent);
			this.animBack.state.Complete += this.animComplete;
			this.animBack.state.Event += this.animEvent;
		}
		
		this.animBack.loop = false;
		this.animFront.loop = false;
		this.animBack.AnimationName = null;
		this.animFront.AnimationName = null;
		this.onCompleteSlotAnimation = callback;

		//Name 문구들 세팅
		UnityEngine.GameObject panel = Global.Manager.UI.Panel.GetPanelEnabled(UI_PANEL.WEAPON_REFORGE_PANEL);
		// If the reforge panel is not enabled, strList keeps the names from the previous Init.
		if (panel != null) {
			strList.Clear();
			List<CArmsPassive> optionData = panel.GetComponent<WeaponReforgePanel>().ReforgeList;
			for (int i = 0; i < optionData.Count; i++) {
				string str = string.Empty;
				string nameText = Global.Manager.UI.Util.UIText(Global.Manager.UI.Data.StatsName[(STAT_TARGET)optionData[i].Target][(STATS)optionData[i].Type]);
				str = nameText;
				strList.Add(str);
			}
		}

		answerSlot = UnityEngine.Random.Range(0, 3)+1;
		// Label i shows entry Count - 3 + i, so with three labels and five names the labels start
		// on entries 2, 3 and 4.
		for (int i = 0; i < labels.Length; i++) {
			labels[i].text = strList[(strList.Count-3) + i];			
		}
		
		strListFlag = 0;
		this.PlayAnimation("set", false);
	}

	public void PlayAnimation(int n, bool is_win) {
		// n indexes strList, which is built in ReforgeList order, so the caller's slot index names
		// the rolled option.
		answer = strList[n];
		// E.g. answerSlot 2 with is_win true plays "win2".
		animName = is_win ? "win"+answerSlot.ToString() : "lose"+answerSlot.ToString();

		animBack.state.SetAnimation(0, "start", false);
		animBack.state.AddAnimation(0, animName, false, 0f);
		animFront.state.SetAnimation(0, "start", false);
		animFront.state.AddAnimation(0, animName, false, 0f);

		NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(20529));
	}

	//----------------------------------------------------//
	//	private methods
	//----------------------------------------------------//
	private void PlayAnimation(string name, bool loop) {
		animBack.loop = loop;
		animFront.loop = loop;
		animBack.AnimationName = name;
		animFront.AnimationName = name;
	}

	void OnComplete(Spine.TrackEntry track) {
		// Only the end of the win or lose clip counts; the "start" entry before it and the "set"
		// pose are ignored.
		if (track.ToString() != animName) return;

		if (this.onCompleteSlotAnimation != null) {
			this.onCompleteSlotAnimation();
		}
	}

	void OnEvent(Spine.TrackEntry track, Spine.Event e) {
		if (track.ToString() != animBack.AnimationName) return;

		switch (e.Data.Name) {
		case "slot_1":
			SetText(0);
			break;
		case "slot_2":
			SetText(1);
			break;
		case "slot_3":
			SetText(2);
			break;
		case "sound_stop":
			NGUITools.PlaySound(Global.Manager.Resource.LoadAudioClip(20530));
			break;
		}
	}

	void SetText(int n) {
		bool idx_check = false;
		if (animName.Contains("win") || animName.Contains("lose")) {
			// The answer replaces the rotating name only during a win or lose clip and only on the
			// label whose index plus one equals answerSlot, e.g. answerSlot 2 puts it on labels[1]
			// at the "slot_2" event.
			if (n+1 == answerSlot) {
				idx_check = true;
			}
		}
	
		if (idx_check) {
			labels[n].text = answer;
		}
		else {
			labels[n].text = strList[strListFlag];
		}
		// The rotation advances on every call, whether or not the answer was shown.
		strListFlag++;
		if (strListFlag >= strList.Count) {
			strListFlag = 0;
		}
	}
}
