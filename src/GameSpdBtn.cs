/*
 * Battle HUD control that shows the game-speed multiplier with its remaining time, and a run-buff
 * timer. Awake caches the child nodes and draws the first state. Each frame, Update refreshes the
 * speed timer while speed is above 1 and the run-buff timer while a run buff is active, reading
 * both from Global.Manager.UI.Data. Clicking speed toggles IgnoreTimeBuff while a boost is active,
 * or opens the speed shop in the Scenario and Planet scenes. Clicking run shows a description
 * bubble for 2 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.UI;
using Core.Utils;

public class GameSpdBtn : MonoBehaviour {

    Dictionary<string, UnityNode> nodes;
    bool prevIgnoreSpd = false;
    int nowGameSpd = 1;
    private bool isRunBuff = false;

    public void Awake()
    {
        nodes = Global.Manager.UI.Util.GetAllChild(transform);
        nodes["GOBubble"].GameObject.SetActive(false);

        SetGameSpdData();
        SetEvent ();
    }

    public void Update()
    {
        if (nowGameSpd > 1)
        {
            ProcessSpdTimer();
        }
        if(isRunBuff)
        {
            ProcessRunBuffTimer();
        }
    }

	/// <summary>
	/// Clears both ignore flags before redrawing. This is also the only place that enables the
	/// run-buff display and its timer.
	/// </summary>
	public void ResetGameSpeed(){
		Global.Info.Local.oriGameSpd = false;
		Global.Manager.Battle.Now.IgnoreTimeBuff = false;
		SetGameSpdData ();
        SetRunBuffData();
	}

    void ProcessSpdTimer()
    {
        string timeStr = string.Empty;

        long ttl = (long)Global.Manager.UI.Data.GameSpeed.GetTime();
        
        // The icon is redrawn whenever the ignore flag or the speed has changed since the last
        // frame.
        if(prevIgnoreSpd != Global.Manager.Battle.Now.IgnoreTimeBuff)
        {
            SetGameSpdData();
            prevIgnoreSpd = Global.Manager.Battle.Now.IgnoreTimeBuff;
        }
        if(nowGameSpd != Global.Manager.UI.Data.GameSpeed.GetSpeed())
        {
            SetGameSpdData();
        }

        // && binds tighter than ||, so the timer is hidden when time has run out, or when the
        // player ignores the boost outside a time skill.
        if (ttl <= 0 || !Global.Manager.Battle.Now.IsTimeSkill && Global.Manager.Battle.Now.IgnoreTimeBuff)
        {
            nodes["LBGameSpdTimer"].GameObject.SetActive(false);
        }
        else
        {
            nodes["LBGameSpdTimer"].GameObject.SetActive(true);
        }
        timeStr = Global.Manager.UI.Util.ConvertSecToTimeUnitString(ttl);
        nodes["LBGameSpdTimer"].transform.GetComponent<UILabel>().text = timeStr;
    }

    /// <summary>
    /// The order of the checks matters. Speeds 5 and 1 are tested before the ignore flag, so speed
    /// 5 keeps its icon even when ignored, while other speeds fall back to the x1 icon. Any speed
    /// other than 1, 2 or 5 uses the 03 icon.
    /// </summary>
    public void SetGameSpdData()
    {
        nowGameSpd = Global.Manager.UI.Data.GameSpeed.GetSpeed();
        if (nowGameSpd == 5)
        {
            nodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_05";
            nodes["LBGameSpdTimer"].GameObject.SetActive(true);            
        }
        else if (nowGameSpd == 1)
        {
            nodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_01";
            nodes["LBGameSpdTimer"].GameObject.SetActive(false);
        }
        else if(Global.Manager.Battle.Now.IgnoreTimeBuff)
        {
            nodes["SPGameSpdIcon"].Sprite.spriteName = "icon_speed_01";
            nodes["LBGameSpdTimer"].GameObject.SetActive(false);
        }
        else if (nowGameSpd == 2)
        {             
            nodes["SPGameSpdIcon"].Sprite.spriteName="icon_speed_02";
            nodes["LBGameSpdTimer"].GameObject.SetActive(true);
        }
        else
        {
            nodes["SPGameSpdIcon"].Sprite.spriteName="icon_speed_03";
            nodes["LBGameSpdTimer"].GameObject.SetActive(true);
        }
    }

    void SetEvent()
    {
        UIEventListener.Get(nodes["GOGameSpd"].GameObject).onClick = GameSpeendBtnClick;
        UIEventListener.Get(nodes["GORunSpd"].GameObject).onClick = GameRunBuffBtnClick;
    }

	void GameSpeendBtnClick(GameObject go){
		// Clicks do nothing while a time skill is running.
		if (!Global.Manager.Battle.Now.IsTimeSkill) {
			if(nowGameSpd > 1) 
			{
                if (Global.Manager.Battle.Now.IgnoreTimeBuff)
                {
                    Global.Manager.Battle.Now.IgnoreTimeBuff = false;
                }
                else
                {
                    Global.Manager.Battle.Now.IgnoreTimeBuff = true;
                }
                SetGameSpdData();
			}
			else if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Scenario" || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Planet")
			{
	            Global.Manager.UI.Panel.ShowPanel(App.Enum.UI_PANEL.GAMESPEED_SHOP_PANEL);
	        }
		}
	}

	void GameRunBuffBtnClick(GameObject go){
		// The coroutine is registered under a fixed key, and it deletes that key itself after
		// hiding the bubble.
		Global.Manager.UI.Panel.CoroutineManager.Add ("GameSpdBtn_RunBuffDesc", CRRunBuffBtnDesc ());
	}

	IEnumerator CRRunBuffBtnDesc() {
        nodes["GOBubble"].GameObject.SetActive(true);
        yield return new WaitForSeconds(2.0f);
        nodes["GOBubble"].GameObject.SetActive(false);
		Global.Manager.UI.Panel.CoroutineManager.Del ("GameSpdBtn_RunBuffDesc");
    }

    /// <summary>
    /// The run button and its timer are turned on only when BuffShop entry 15 holds an item with a
    /// TTL above 0. Otherwise the button is hidden.
    /// </summary>
    void SetRunBuffData()
    {
        if (Global.Manager.UI.Data.BuffShop.ContainsKey(15) && Global.Manager.UI.Data.BuffShop[15].BuffShopItem != null && Global.Manager.UI.Data.BuffShop[15].BuffShopItem.TTL > 0)
        {
            nodes["GORunSpd"].GameObject.SetActive(true);
            isRunBuff = true;
        }
        else
        {
            nodes["GORunSpd"].GameObject.SetActive(false);
        }
    }

    void ProcessRunBuffTimer()
    {
        // Failures here, such as a missing entry 15, are logged instead of being thrown out of
        // Update every frame.
        try
        {
            string timeStr = string.Empty;


            long ttl = System.Convert.ToInt64(Global.Manager.UI.Data.BuffShop[15].BuffShopItem.TTL);

            if (ttl < 1)
            {
                SetRunBuffData();
                return;
            }

            timeStr = Global.Manager.UI.Util.ConvertSecToTimeUnitString(ttl);
            nodes["LBGameRunTimer"].Label.text = timeStr;
        }
        catch(System.Exception e)
        {
            AppLogger.Error("ProcessRunBuffTimer : {0}", e.Message);
        }
    }


}
