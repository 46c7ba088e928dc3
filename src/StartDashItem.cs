/*
 * Drives one row of a stage-milestone reward track. SetData stores a list index and the shared
 * milestone list, then fills the labels and box icon. It then picks a display state from three
 * things: the user's saved step, the current max stage of the row's map, and its reborn count.
 * SetButton either marks the row finished or hands off to CheckStage, which sets the progress bar
 * and indicator and chooses among the other states. DisplayView then toggles the state nodes and
 * rebinds the button click handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using DG.Tweening;
using static Global;
using TBL.Data;
using Core.Utils;
using App.Enum;

public class StartDashItem : MonoBehaviour {
	public enum DISPLAY_STATE {
		NORMAL, //도달 전
		REWARD, //수령 가능
		READYTOGET, //도달했지만, 리본횟수는 부족할때
		NEEDREBORNCOUNT, //리본횟수 중복시 노출될 버튼. 토스트로 안내.
		COMPLETE, //완료, 보상 수령 완료
	}
	
	[SerializeField] UILabel lbStage; //스테이지.
	[SerializeField] UILabel lbTitle; //뭘 얻을 수 있는지 설명
	[SerializeField] UILabel lbButtonName; //명칭
	[SerializeField] GameObject objIndicator; // progressBar Indicator

	[Header("State Node")]
	[SerializeField] GameObject objComplete; //완료
	[SerializeField] GameObject objReward; //보상
	[SerializeField] GameObject objNormal; //일반.
	[SerializeField] GameObject objButtonDisable; //disable된 상태.

	[SerializeField] GameObject objPoint; //달성 포인트
	[SerializeField] GameObject objNoti; //느낌표. 알림팝업

	[SerializeField] UIButton buttonReward; //보상
	[SerializeField] UIButton buttonDetail; //상세
	[SerializeField] UISprite sprIcon; //보상 박스
	[SerializeField] UIProgressBar sliderProgress; // progressBar

	/// <summary>
	/// CheckStage compares against the entry at id-1 and SetButton against the last entry, so the
	/// progress math treats neighbouring entries as consecutive milestones.
	/// </summary>
	List<CStartDash> tableList;
	/// <summary>
	/// Holds the last state passed to DisplayView; the click handlers read it to decide what to
	/// show.
	/// </summary>
	DISPLAY_STATE displayState;
	int id;

	/// <summary>
	/// SetInfo and SetButton both index tableList[id], so id and tableList must be stored before
	/// they run.
	/// </summary>
	public void SetData(int id, List<CStartDash> tableList) {
		this.id = id;
		this.tableList = tableList;
		SetInfo();
		SetButton();
	}

	//info 셋팅.
	void SetInfo() {
		lbStage.text = string.Format(Manager.UI.Util.UIText("Banner_StageInfo"), tableList[id].Stage.ToString());
		lbTitle.text = Manager.UI.Util.UIText(tableList[id].ContainerName);
		lbButtonName.text = Manager.UI.Util.UIText("UI_ETC_091");

		// Boxes known to ArmsBoxDesc take their icon from that table and the shop atlas; any other
		// entry falls back to its own BannerIcon in the common atlas.
		if (Table.Manager.Inst.GenData.ArmsBoxDesc.ContainsKey(tableList[id].BoxID)) {
			sprIcon.atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/Shop Icon");
			sprIcon.spriteName = Table.Manager.Inst.GenData.ArmsBoxDesc[tableList[id].BoxID].IconSprite;
		} else {
			sprIcon.atlas = Manager.UI.Data.AtlasPool.Get("Atlas/Common/Common Icon");
			sprIcon.spriteName = tableList[id].BannerIcon;
		}
	}

	//버튼 셋팅.
	void SetButton() {
		// Clearing first matters because COMPLETE binds nothing, so without this a handler from an
		// earlier SetData would stay on the buttons.
		buttonDetail.onClick.Clear();
		buttonReward.onClick.Clear();
		//스팟대시 데이터 있음.
		if (Global.Data.User.StartDash.ContainsKey(tableList[id].MapID)) {
			//현재 세팅된 index가 유저의 세팅값보다 작음.
			if (Global.Data.User.StartDash[tableList[id].MapID].step > id) {
				// A saved step above id means this milestone is complete; for example, step 3
				// marks ids 0 to 2 as COMPLETE.
				int currentStageLv = 0;
				int planetIndex = tableList[id].MapID;

				// A MapID below 1 reads the scenario max level; otherwise the planet's maxLv is
				// used, or 0 when the user has no data for that planet.
				if (planetIndex < 1) {
					currentStageLv = Global.Data.User.ScenarioMaxLv;
				} else if (Global.Data.User.GetPlanetData(planetIndex) != null) {
					currentStageLv = Global.Data.User.GetPlanetData(planetIndex).maxLv;
				} else {
					currentStageLv = 0;
				}

				//현재 도달한 index면 인디케이터 활성화.
				if (currentStageLv.Equals(tableList[id].Stage)) {
					objIndicator.SetActive(true);
				//현재 도달한 index거나, 마지막 스테이지 스타트대시까지 완료면 활성화.
				} else if (currentStageLv >= tableList[tableList.Count - 1].Stage && id.Equals(tableList.Count - 1)) {
					objIndicator.SetActive(true);
				} else {
					objIndicator.SetActive(false);
				}

				objPoint.SetActive(true);

				sliderProgress.value = 1f;

				//thumb 좌표 변경.
				float thumbX = -100f + 200f * sliderProgress.value;
				// The thumb x maps slider 0..1 onto -100..100 local units; value 1 puts it at 100,
				// the right end.
				objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);
				DisplayView(DISPLAY_STATE.COMPLETE);

			//index 도달
			} else {
				// A step equal to or below id means the milestone is not complete; the step is
				// passed on so CheckStage can tell the current milestone from later ones.
				CheckStage(Global.Data.User.StartDash[tableList[id].MapID].step);
			}

		//스폿대시 데이터가 아예 없음.
		} else {
			// No saved data for this map is treated as step 0.
			CheckStage(0);
		}
	}

	//stage도달여부 체크.
	void CheckStage(int value) {
		// Reached milestones get a full bar and a state from the reborn count. Unreached ones get
		// a partial bar from the distance to the previous milestone and show NORMAL.
		int currentStageLv = 0;
		int rebornCount = 0;
		int planetIndex = tableList[id].MapID;

		if (planetIndex < 1) {
			currentStageLv = Global.Data.User.ScenarioMaxLv;
			rebornCount = Global.Data.User.ScenarioReborn.count;
		} else if (Global.Data.User.GetPlanetData(planetIndex) != null) {
			currentStageLv = Global.Data.User.GetPlanetData(planetIndex).maxLv;
			rebornCount = Global.Data.User.GetPlanetData(planetIndex).reborn.count;
		} else {
			currentStageLv = 0;
			rebornCount = 0;
		}

		//세팅된 포인트에 도달했을 경우.
		if (currentStageLv >= tableList[id].Stage) {
			sliderProgress.value = 1f;

			//마지막 stage
			if (id.Equals(tableList.Count - 1)) {
				objIndicator.SetActive(true);

				//thumb 좌표 변경.
				float thumbX = -100f + 200f * sliderProgress.value;
				objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);

			//마지막 stage가 아닐경우.
			} else {
				//현재 세팅된 포인트 진행상황이면 인디케이터 보이기.
				if (tableList[id].Stage.Equals(currentStageLv)) {
					objIndicator.SetActive(true);

					//thumb 좌표 변경.
					float thumbX = -100f + 200f * sliderProgress.value;
					objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);
				//진행할 인디케이터가 아니면 안보이기.
				} else {
					objIndicator.SetActive(false);
				}
			}

			objPoint.SetActive(true);

			int progress = value;
			// The key is built from the milestone ID, so each milestone keeps its own stored
			// baseline reborn count.
			string rebornCountKey = string.Format("startDash_reborn_cnt_{0}", tableList[id].ID.ToString());
			int prevRebornCountValues = Manager.UI.Util.UID_GetData(rebornCountKey);

			//현재 진행상황과, 현재 세팅중인 포인트값이 같으면.
			if (progress.Equals(id)) {
				// A negative stored value is taken as no baseline yet: the current reborn count is
				// saved and the row shows NEEDREBORNCOUNT. For example, if 2 is saved and the
				// count later becomes 3, the row shows REWARD.
				if (prevRebornCountValues < 0) {
					DisplayView(DISPLAY_STATE.NEEDREBORNCOUNT);
					Manager.UI.Util.UID_SaveData(rebornCountKey, rebornCount);

				} else {
					//리본횟수가 부족하지 않으면.
					if (rebornCount > prevRebornCountValues) {
						// Only the milestone whose id equals the saved step can show REWARD; a
						// later milestone that is also reached shows READYTOGET at most.
						DisplayView(DISPLAY_STATE.REWARD);

					//여전히 리본횟수가 부족하면.
					} else {
						DisplayView(DISPLAY_STATE.NEEDREBORNCOUNT);
					}
				}
				
			//이미 리본 횟수가 지나간 상황이면 오픈해줌.
			} else {
                if (prevRebornCountValues < 0) {
                    DisplayView(DISPLAY_STATE.NEEDREBORNCOUNT);
                    Manager.UI.Util.UID_SaveData(rebornCountKey, rebornCount);

                } else if (rebornCount > prevRebornCountValues) {
                    DisplayView(DISPLAY_STATE.READYTOGET);
                } else {
                    DisplayView(DISPLAY_STATE.NEEDREBORNCOUNT);
                }
            }

		//설정된 stage포인트에 도달하지 못함.
		} else {
			// prev is clamped to 0, so for id 0 both prev and id point to the same entry.
			int prev = (id - 1) < 0 ? 0 : (id - 1);

			//이전 포인트 도달.
			if (currentStageLv > tableList[prev].Stage) {
				objIndicator.SetActive(true);
				objPoint.SetActive(false);
				
				// Worked example: prev Stage 10, this Stage 30, level 16 gives 6/20 = 0.3, so the
				// thumb lands at -100 + 60 = -40.
				int baseStage = tableList[id].Stage - tableList[prev].Stage;
				if (baseStage < 0) {

				} else {
					int status = currentStageLv - tableList[prev].Stage;
					float next = (float)status / (float)baseStage;
					sliderProgress.value = (next >= 1f) ? 1f : next;

					//thumb 좌표 변경.
					float thumbX = -100f + 200f * sliderProgress.value;
					objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);
				}

			//첫 번째 포인트일 경우만.
			} else if (id.Equals(0)) {
				objIndicator.SetActive(true);
				objPoint.SetActive(false);

				//0으로 시작.
				float normalNext = (float)currentStageLv / (float)tableList[prev].Stage;
				sliderProgress.value = (normalNext >= 1f) ? 1f : normalNext;

				//thumb 좌표 변경.
				float thumbX = -100f + 200f * sliderProgress.value;
				objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);

			//보이지 않음.
			} else {
				// Milestones whose previous milestone is not yet passed show an empty bar with no
				// indicator or point.
				objIndicator.SetActive(false);
				objPoint.SetActive(false);
				sliderProgress.value = 0f;
			}

			// NORMAL is set for every unreached milestone, whatever the bar shows.
			DisplayView(DISPLAY_STATE.NORMAL);
		}
	}

	//디테일 버튼 클릭시.
	void OnClickDetail() {
		// Opens the reward info panel with the box ID, the milestone entry, and whether the row is
		// currently in REWARD.
		Manager.UI.Panel.ShowPanel(UI_PANEL.STARTDASH_REWARD_INFO_PANEL, new object[] {
			tableList[id].BoxID,
			tableList[id],
			(displayState == DISPLAY_STATE.REWARD)
		});
	}

	//보상 아이템 info 팝업
	void OnClickReward() {
		// DisplayView binds this to the reward button only in REWARD; it passes the same arguments
		// as OnClickDetail.
		Manager.UI.Panel.ShowPanel(UI_PANEL.STARTDASH_REWARD_INFO_PANEL, new object[] {
			tableList[id].BoxID,
			tableList[id],
			(displayState == DISPLAY_STATE.REWARD)
		});
	}

	//알림 팝업
	void OnClickAlarm() {
		// DisplayView binds this to the reward button in READYTOGET and NEEDREBORNCOUNT; each of
		// these states opens a popup with different text, and any other state does nothing.
		switch (displayState) {
			case DISPLAY_STATE.READYTOGET :
				Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[2] {
					Manager.UI.Util.UIText("UI_ETC_140"),
					Manager.UI.Util.UIText("Banner_Notice_Popup2")
				});
				break;
			case DISPLAY_STATE.NEEDREBORNCOUNT :
				Manager.UI.Panel.ShowPanel(UI_PANEL.POPUP_PANEL, new object[2] {
					Manager.UI.Util.UIText("UI_ETC_140"),
					Manager.UI.Util.UIText("Banner_Notice_Popup1")
				});
				break;
			default:
				break;
		}
	}
	
	//display
	void DisplayView(DISPLAY_STATE state) {
		// The state is stored before the switch, so the handlers bound below read the new state
		// when clicked.
		displayState = state;
		switch (state) {
			//일반 도달이전.
			case DISPLAY_STATE.NORMAL : 
				objComplete.SetActive(false);
				objReward.SetActive(false);
				objNormal.SetActive(true);
				objButtonDisable.SetActive(true);
				objNoti.SetActive(false);

				// The button label moves to x 15 only in REWARD; every other state puts it at (0,
				// 2, 0).
				lbButtonName.gameObject.transform.localPosition = Vector3.up * 2;

				buttonDetail.gameObject.SetActive(true);
				buttonDetail.onClick.Clear();
				EventDelegate.Add(buttonDetail.onClick, OnClickDetail);
				break;

			//보상 대기 상태.
			case DISPLAY_STATE.REWARD : 
				objComplete.SetActive(false);
				objReward.SetActive(true);
				objNormal.SetActive(false);
				objButtonDisable.SetActive(false);
				objNoti.SetActive(true);

				lbButtonName.gameObject.transform.localPosition = new Vector3(15, 2, 0);

				buttonReward.onClick.Clear();
				EventDelegate.Add(buttonReward.onClick, OnClickReward);

				buttonDetail.gameObject.SetActive(true);
				buttonDetail.onClick.Clear();
				EventDelegate.Add(buttonDetail.onClick, OnClickDetail);
				break;

			//도달했지만, 리본횟수 부족.
			//리본횟수가 부족하지만 이미 지나간 map까지는 이곳으로 진입 모두 READYTOGET.
			//리본횟수 중복으로 리본 횟수가 부족할 경우 NEEDREBORNCOUNT.
			case DISPLAY_STATE.READYTOGET :
			//도달했지만, 리본횟수가 부족.
			case DISPLAY_STATE.NEEDREBORNCOUNT :
				objComplete.SetActive(false);
				objReward.SetActive(true);
				objNormal.SetActive(false);
				objButtonDisable.SetActive(true);
				objNoti.SetActive(false);

				lbButtonName.gameObject.transform.localPosition = Vector3.up * 2;

				buttonReward.onClick.Clear();
				EventDelegate.Add(buttonReward.onClick, OnClickAlarm);

				buttonDetail.gameObject.SetActive(true);
				buttonDetail.onClick.Clear();
				EventDelegate.Add(buttonDetail.onClick, OnClickDetail);
				break;

			//모두 완료
			case DISPLAY_STATE.COMPLETE :
				objComplete.SetActive(true);
				objReward.SetActive(true);
				objNormal.SetActive(false);
				objButtonDisable.SetActive(false);
				objNoti.SetActive(false);

				lbButtonName.gameObject.transform.localPosition = Vector3.up * 2;
				
				buttonReward.onClick.Clear();
				buttonDetail.onClick.Clear();
				// COMPLETE hides the detail button and leaves both buttons without handlers, so
				// the row can no longer be clicked.
				buttonDetail.gameObject.SetActive(false);
				break;

			default:
				break;
		}
	}

	//thumb position 맞춰주기.
	public void SetThumb() {
		//thumb 좌표 변경.
		float value = sliderProgress.value;
		// Recomputes the indicator position from the slider's current value with the same
		// -100..100 mapping, so the thumb can be realigned without running SetData again.
		sliderProgress.value = value;
		float thumbX = -100f + 200f * value;
		objIndicator.transform.localPosition = new Vector3(thumbX, 0, 0);
	}
}
