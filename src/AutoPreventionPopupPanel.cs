using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.UI;

/// <summary>
/// Check against automated play before a doubled reward: the player must tap the button that shows
/// the asked number. The right button closes the popup and, for a return, sends the doubled return;
/// a wrong one turns the popup into a warning, and closing the warning ends the game (Panel's
/// ClosePanel asks IsWarningPopup). data[0] opens it as a warning, data[1] marks a doubled return.
/// </summary>
public class AutoPreventionPopupPanel : TSBasePanel
{
    private const int answerCount = 3;

    private Dictionary<string, UnityNode> nodes;
    private bool isWarning;
    private bool isDoubleReborn;
    private int answer;

    public override void Init(App.Enum.UI_PANEL panel, params object[] data)
    {
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
            UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClickCloseBtn;
            for (int i = 1; i <= answerCount; i++)
            {
                UIEventListener.Get(nodes["GOAnswerBtn_" + i].GameObject).onClick = ClickAnswer;
            }
        }

        base.Init(panel, data);

        isWarning = data.Length > 0 && (bool)data[0];
        isDoubleReborn = data.Length > 1 && (bool)data[1];

        if (isWarning)
        {
            SetWarning();
        }
        else
        {
            SetQuestion();
        }
    }

    public bool IsWarningPopup()
    {
        return isWarning;
    }

    /// <summary>
    /// Three different numbers from 1 to 99, one of which is asked for.
    /// </summary>
    private void SetQuestion()
    {
        nodes["GOQuestionGrp"].GameObject.SetActive(true);
        nodes["GOWarningGrp"].GameObject.SetActive(false);

        List<int> numbers = new List<int>();
        while (numbers.Count < answerCount)
        {
            int n = Random.Range(1, 100);
            if (!numbers.Contains(n))
            {
                numbers.Add(n);
            }
        }

        answer = numbers[Random.Range(0, answerCount)];
        nodes["LBQuestion"].Label.text = answer.ToString();
        for (int i = 1; i <= answerCount; i++)
        {
            nodes["LBAnswer_" + i].Label.text = numbers[i - 1].ToString();
        }
    }

    private void SetWarning()
    {
        isWarning = true;
        nodes["GOQuestionGrp"].GameObject.SetActive(false);
        nodes["GOWarningGrp"].GameObject.SetActive(true);
    }

    private void ClickAnswer(GameObject go)
    {
        int index = int.Parse(go.name.Substring("GOAnswerBtn_".Length));
        if (nodes["LBAnswer_" + index].Label.text != answer.ToString())
        {
            SetWarning();
            return;
        }

        EndPanel();

        if (isDoubleReborn)
        {
            Global.Manager.UI.Panel.CoroutineManager.Add("AutoPreventionReborn", DoubleReborn());
        }
    }

    /// <summary>
    /// The same doubled return as the return panel's bonus button. As there, the return request
    /// goes out a frame after the begin call has finished.
    /// </summary>
    private IEnumerator DoubleReborn()
    {
        string price = Global.Data.User.GetPrice().ToString().Split('.')[0];
        bool isBegun = false;

        if (Global.Data.User.IsPlayingPlanet)
        {
            Global.Manager.Battle.Planet.SendPlanetBegin(true, () => { isBegun = true; });
        }
        else
        {
            Global.Manager.Battle.Scenario.SendScenarioBegin(true, () => { isBegun = true; });
        }

        while (!isBegun)
        {
            yield return null;
        }
        yield return null;

        if (Global.Data.User.IsPlayingPlanet)
        {
            Global.Data.User.GameRebornReqForPlanet(price, true, GameRebornResp);
        }
        else
        {
            Global.Data.User.GameRebornReq(price, true, GameRebornResp, is_time_warp: LocalSaveInfoUtil.GetUserUseNuclearFuel());
        }

        Global.Manager.UI.Panel.CoroutineManager.Del("AutoPreventionReborn");
    }

    private void GameRebornResp(string result, string reply, App.Net.ReqBase reqBase)
    {
    }
}
