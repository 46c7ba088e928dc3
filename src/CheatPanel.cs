using App.Enum;
using App.Net;
using UnityEngine;

/// <summary>
/// CheatPanel 클래스
/// 치트 패널 팝업 관련 클래스
/// </summary>
public class CheatPanel : BasePanel
{
    // 입력 메세지 박스
    public UIInput msgBox;
    // 팝업 오브젝트
    public GameObject popupObj;
    // 닫기 버튼 오브젝트
    public GameObject closeBtnObj;
    // 입력 완료 버튼 오브젝트
    public GameObject submitBtnObj;

    // Kingdom
    private static Kingdom kingdom;
    // 게임키
    private static string gameKey;
    // 레이드 보스 시작 Ack
    private RaidBossBegin.Ack raidBeginAck;

    /// <summary>
    /// Developer panel for typing commands; SubmitInput has no body here, so Send does nothing.
    /// </summary>
    public CheatPanel()
    {
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);        

        OpenTweenAni();
        SetEvent();
    }

    /// <summary>
    /// 종료
    /// </summary>
    public override void EndPanel()
    {
        CloseTweenAni();
    }

    public void SubmitInput()
    {
    }

    /// <summary>
    /// 입력받은 값을 처리하는 함수
    /// </summary>
    /// <param name="value">입력값</param>
    private void ArmsBox(string value) {
	}

    /// <summary>
    /// 입력받은 값을 처리하는 함수
    /// </summary>
    /// <param name="value">입력값</param>
    /// <param name="count">입력갯수</param>
	private void AddBox(string value, string count) {
		// Convert.ToInt32 throws FormatException on non-numeric text and OverflowException past
		// int range; nothing catches either.
		var cnt1 = System.Convert.ToInt32(value);
		var cnt2 = System.Convert.ToInt32( count);
       
		// The third argument is always 0 here.
		Global.Data.User.AddBoxInven(cnt1, cnt2, 0);
	}
	
	/// <summary>
    /// 입력받은 값을 처리하는 함수
    /// </summary>
    /// <param name="value">입력값</param>
    private void OpenBox(string value) {
	}	

    /// <summary>
    /// 입력받은 값을 처리하는 함수
    /// </summary>
    /// <param name="value1">입력값</param>
	private void AddArm(string value1, string value2) {
		var cnt1 = System.Convert.ToInt32(value1);
		var cnt2 = System.Convert.ToInt32(value2);

		Global.Data.User.AddWeaponInven(cnt1, cnt2);
	}

    /// <summary>
    /// 이벤트 설정
    /// </summary>
	private void SetEvent() {
		UIEventListener.Get(closeBtnObj).onClick = EventController;
		UIEventListener.Get(submitBtnObj).onClick = EventController;
	}

    /// <summary>
    /// 이벤트 컨트롤러
    /// </summary>
    /// <param name="go">GameObject</param>
	private void EventController(GameObject go) {
		// Dispatch goes by GameObject name, so renaming CloseBtn or SendBtn in the prefab silently
		// breaks the buttons.
		switch (go.name)
		{
			case "CloseBtn":
				CloseBtnClick();
				break;
			case "SendBtn":
				SubmitInput();
				break;
		}
	}	

	private void CloseBtnClick() {
		EndPanel();
	}
	
	private void AniTweenClear() {
		// Clears callbacks left from an earlier close, so a reopened popup is not deactivated when
		// its open tween ends.
		this.popupObj.GetComponent<TweenScale>().onFinished.Clear();
	}

	private void OpenTweenAni() {
		this.AniTweenClear();
		this.popupObj.GetComponent<TweenScale>().PlayForward();
	}
	
	private void CloseTweenAni() {
		this.AniTweenClear();
		// Deactivation and base.EndPanel wait until the reverse tween finishes, so the close
		// animation stays visible.
		this.popupObj.GetComponent<TweenScale>().onFinished.Add(new EventDelegate(delegate () {
			transform.gameObject.SetActive(false);
			base.EndPanel();
		}));
		
		this.popupObj.GetComponent<TweenScale>().PlayReverse();
	}
}
