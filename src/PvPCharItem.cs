/*
 * Drives one character slot in the PvP battle HUD. Init caches the slot's child nodes by name,
 * binds a tap on the face icon, and shows the icon, grade and battle state for the given unit.
 * While the unit is alive, Update reads the current battle's rage count and gauge every frame,
 * fills three charge sprites and switches the slot between charged and idle looks. DeadPc stops
 * that polling and moves the slot into its dead look. A tap starts rage mode only while the slot
 * is charged.
 */
using System.Collections.Generic;
using UnityEngine;

using static Global;
using App.Game;

public class PvPCharItem : MonoBehaviour
{
    /// <summary>
    /// Child nodes keyed by object name and filled once, so the children GOFaceIconGrp, SPBg,
    /// SPIcon, LBGrade, GOGradeGrp, GOBgGrp and SPCharging_1 to 3 must exist.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes = null;

    // member variable
    private App.UI.Unit unit;

    private int charIdx = 0;
    private bool isCharing = false;
    private bool isDead = false;

    private enum TYPE
    {
        BATTEL = 0,
        DEAD = 1,
        STAY = 2
    };

    public void Update()
    {
        // Once dead, the rage display stops updating until SetData runs again.
        if (isDead == true)
            return;

        try
        {
            if (Manager.Battle.Now != null)
                SetRageInfo(Manager.Battle.Now.RageCount, Manager.Battle.Now.RageGuage);

        }
        catch (System.Exception ee)
        {
            Core.Utils.AppLogger.OnException(ee, false);
        }
    }

    public void Init(App.UI.Unit unit)
    {
        if (nodes == null)
        {
            nodes = Manager.UI.Util.GetAllChild(this.transform);
            SetEvent();
        }

        this.unit = unit;
        SetData();
    }

    public void SetData()
    {
        isDead = false;

        SetIcon();
        SetGrade();
        SetBattleState();
    }

    public void DeadPc()
    {
        isDead = true;

        SetDeadState();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOFaceIconGrp"].GameObject).onClick = UseRageMode;
    }

    public void SetBattleState()
    {
        SetGrade();
        SetIcon();

        // The slot starts in the charged look; the next Update with a rage count below 1 switches
        // it back.
        SetCharing(true);

        nodes["GOBgGrp"].GameObject.SetActive(true);
        nodes["GOFaceIconGrp"].TweenPosition.PlayForward();
    }

    private void SetDeadState()
    {
        // The dead tween starts from the icon's current height, so it works whether the charged or
        // the idle tween ran last.
        Vector3 pos = nodes["GOFaceIconGrp"].transform.localPosition;
        nodes["GOFaceIconGrp"].TweenPosition.from = new Vector3(0f, pos.y, 0f);
        nodes["GOFaceIconGrp"].TweenPosition.to = new Vector3(0f, -20f, 0f);

        SetDeadIcon();

        nodes["GOBgGrp"].GameObject.SetActive(false);
        nodes["GOGradeGrp"].GameObject.SetActive(false);

        nodes["GOFaceIconGrp"].TweenPosition.PlayForward();
    }

    // ==================== UI ======================== // 
    private void SetGrade()
    {
        int garde = this.unit.Grade;
        if (garde == 0)
        {
            nodes["GOGradeGrp"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOGradeGrp"].GameObject.SetActive(true);
            nodes["LBGrade"].Label.text = garde.ToString();
        }
    }

    private void SetCharing(bool isAble)
    {
        nodes["GOFaceIconGrp"].TweenPosition.from = new Vector3(0f, 13, 0f);
        nodes["GOFaceIconGrp"].TweenPosition.to = new Vector3(0f, 42, 0f);

        if (isAble == true)
        {
            nodes["GOFaceIconGrp"].TweenPosition.PlayForward();
            nodes["SPBg"].Sprite.SetDimensions(117, 179);
            nodes["SPBg"].Sprite.color = new Color32(246, 205, 0, 255); //F6CD00
            isCharing = true;
        }
        else
        {
            nodes["GOFaceIconGrp"].TweenPosition.PlayReverse();
            nodes["SPBg"].Sprite.SetDimensions(117, 154);
            nodes["SPBg"].Sprite.color = new Color32(58, 93, 121, 255); //3B5D79
            isCharing = false;
        }
    }

    private void SetIcon()
    {
        nodes["SPIcon"].Sprite.spriteName = Manager.UI.Util.GetCharcterIcon(this.unit.Base.Idx, false);
    }

    private void SetDeadIcon()
    {
        nodes["SPIcon"].Sprite.spriteName = Manager.UI.Util.GetCharcterIcon(this.unit.Base.Idx, true);
    }

    private void SetRageInfo(int count, float RageGuage)
    {
        try
        {
            // With count 1 and gauge 40, SPCharging_1 is full, SPCharging_2 shows 0.4 and
            // SPCharging_3 is empty; a count of 3 or more fills all three.
            for (int i = 1; i <= 3; i++)
            {
                string key = "SPCharging_" + i;
                if (i <= count)
                {
                    nodes[key].Sprite.fillAmount = 1.0f;
                }
                else
                {
                    nodes[key].Sprite.fillAmount = 0.0f;

                    if (i == count + 1)
                        nodes[key].Sprite.fillAmount = RageGuage / 100;
                }
            }

            // The look changes only on a transition, so the tween is not restarted every frame.
            if (count > 0 && isCharing == false)
                SetCharing(true);
            else if (count < 1 && isCharing == true)
                SetCharing(false);
        }
        catch (System.Exception ee)
        {
            Core.Utils.AppLogger.Info(ee.Message);
        }
    }

    private void UseRageMode(GameObject go)
    {
        if (isCharing == false)
            return;

        App.Game.UnitList list = Manager.Battle.Now.GetUnitList(App.Enum.UNIT_GROUP.PLAYER);
        // Finds the battle unit whose data index matches this slot's unit and starts rage mode on
        // the first match; if nothing matches, nothing happens.
        for (int i = 0, max = list.Count; i < max; i++)
        {
            if (list[i].Data.Idx == this.unit.Base.Idx)
            {
                Manager.Battle.Now.BeginRageMode(list[i]);
                return;
            }
        }
    }
}
