/*
 * A party-slot widget for one character in a battle HUD. Init caches the child nodes and hooks the
 * face-icon click the first time only, then stores the unit, reads the rage slot count from the
 * constant table, and shows the icon, grade and raised state. Update copies the current battle's
 * rage count and gauge into the charging sprites each frame, and raises or lowers the face
 * depending on whether a full charge is banked. DeadPc switches only the matching slot to a frozen
 * dead look, and a click while charged starts rage mode for that character's battle unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using App.Game;

public class CKCharItem : MonoBehaviour {
    /// <summary>
    /// Background tint used while the slot is charged. Because it is public, Unity serializes it
    /// and it can be changed per instance.
    /// </summary>
    public Color32 ActiveColor = new Color32(4, 153, 191, 255);
    /// <summary>
    /// Child nodes keyed by name. This stays null until the first Init, which is why SetRageInfo
    /// checks it.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;
    private App.UI.Unit unit;
    private int charIdx;

    private enum TYPE
    {
        BATTEL,
        DEAD,
        SUB_WAIT
    }
    
    /// <summary>
    /// Records whether SetCharing last applied the active look. SetRageInfo compares against it so
    /// the tween only replays on a change, and UseRageMode ignores clicks while it is false.
    /// </summary>
    private bool isCharing;
    /// <summary>
    /// Set by DeadPc and cleared by SetData. While it is set, Update does nothing.
    /// </summary>
    private bool isDead;
    /// <summary>
    /// Number of charging sprites, which are expected to be named SPCharging_1 up to
    /// SPCharging_gageMax.
    /// </summary>
    private int gageMax;

    public void Update()
    {
        // Without this guard, SetRageInfo could call SetCharing and overwrite the tween endpoints
        // that SetDeadState set.
        if (isDead)
            return;

        try
        {
            if (Global.Manager.Battle.Now != null)
            {
                SetRageInfo(Global.Manager.Battle.Now.RageCount, Global.Manager.Battle.Now.RageGuage);
            }
        }
        catch (Exception ex)
        {
            Core.Utils.AppLogger.OnException(ex, false);
        }
    }
    
    public void Init(App.UI.Unit unit){

        // Reusing a slot skips the child scan and the event hookup.
        if(nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            SetEvent();
        }
        gameObject.SetActive(true);

        this.unit = unit;

        gageMax = (int)Core.Utils.Singleton<Table.Manager>.Inst.Reader.CONST[ "Kingdom_Rage_Count" ].Value;

        SetData();
        // This always starts raised. If the rage count is 0, the next Update sees isCharing true
        // and lowers the slot again.
        SetBattleState();

    }
    
    public void SetData()
    {
        // Clearing the dead flag lets a reused slot receive updates again.
        isDead = false;

        SetIcon();
        SetGrade();
    }

    public void DeadPc(int charIdx)
    {
        if (unit == null)
            return;
        
        // The panel sends the death notice to every slot, so only the slot whose unit index
        // matches reacts.
        if (charIdx != unit.Base.Idx)
            return;

        isDead = true;
        SetDeadState();
    }
    
    private void SetEvent()
    {
        UIEventListener.Get(nodes[ "GOFaceIconGrp" ].GameObject).onClick = UseRageMode;
    }
    
    public void SetBattleState()
    {
        SetCharing(true);

        nodes[ "GOBgGrp" ].GameObject.SetActive(true);
        nodes[ "GOFaceIconGrp" ].TweenPosition.PlayForward();
    }
    
    private void SetDeadState()
    {
        // The drop starts from the icon's current height, wherever the raise or lower tween left
        // it.
        Vector3 beforePos = nodes[ "GOFaceIconGrp" ].transform.localPosition;
        nodes[ "GOFaceIconGrp" ].TweenPosition.from = new Vector3(0, beforePos.y, 0);
        nodes[ "GOFaceIconGrp" ].TweenPosition.to = new Vector3(0, -20, 0);

        SetDeadIcon();

        nodes[ "GOBgGrp" ].GameObject.SetActive(false);
        nodes[ "GOGradeGrp" ].GameObject.SetActive(false);
        nodes[ "GOFaceIconGrp" ].TweenPosition.PlayForward();
    }
    
    private void SetCharing(bool isAble)
    {
        // Both endpoints are reset on every call because SetDeadState replaces them. PlayForward
        // moves toward to and PlayReverse moves back toward from.
        nodes[ "GOFaceIconGrp" ].TweenPosition.from = new Vector3(0, 13, 0);
        nodes[ "GOFaceIconGrp" ].TweenPosition.to = new Vector3(0, 42, 0);

        if (isAble)
        {
            nodes[ "GOFaceIconGrp" ].TweenPosition.PlayForward();
            nodes[ "SPBg" ].Sprite.SetDimensions(117, 179);
            nodes[ "SPBg" ].Sprite.color = ActiveColor;
            isCharing = true;
        }
        else
        {
            nodes[ "GOFaceIconGrp" ].TweenPosition.PlayReverse();
            nodes[ "SPBg" ].Sprite.SetDimensions(117, 154);
            nodes[ "SPBg" ].Sprite.color = new Color32(58, 93, 121, 255);
            isCharing = false;
        }
    }
    
    private void SetGrade()
    {
        int currnetGrade = unit.Grade;
        
        // A grade of 0 hides the grade group entirely.
        if(currnetGrade == 0)
        {
            nodes[ "GOGradeGrp" ].GameObject.SetActive(false);
        }
        else
        {
            nodes[ "GOGradeGrp" ].GameObject.SetActive(true);
            nodes[ "LBGrade" ].Label.text = currnetGrade.ToString();
        }
    }
    
    private void SetIcon()
    {
        nodes[ "SPIcon" ].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(this.unit.Base.Idx, false);
    }

    private void SetDeadIcon()
    {
        nodes[ "SPIcon" ].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(this.unit.Base.Idx, true);
    }
    
    private void SetRageInfo(int count, float RageGuage)
    {
        try
        {
            if (nodes == null)
                return;

            // Worked example with gageMax 3, count 1 and RageGuage 40: slot 1 fills to 1, slot 2
            // to 0.4 and slot 3 to 0. Once count reaches gageMax, no partial slot is shown.
            for (int i = 1; i <= gageMax; i++)
            {
                var key = "SPCharging_" + i;

                if (i <= count)
                {
                    nodes[ key ].Sprite.fillAmount = 1f;
                }
                else
                {
                    // The reset comes first so that only slot count+1 receives a partial fill.
                    nodes[ key ].Sprite.fillAmount = 0f;

                    if (i == count + 1)
                    {
                        nodes[ key ].Sprite.fillAmount = RageGuage / 100f;
                    }
                }
            }

            if (count > 0)
            {
                //캐릭터 상단 사용버튼 표시 ON
                if (isCharing == false)
                    SetCharing(true);
            }
            else
            {
                //캐릭터 상단 사용버튼 표시 OFF
                if (isCharing == true)
                    SetCharing(false);
            }
        }
        catch (Exception ex)
        {
            // Failures such as a missing sprite key are logged and the frame continues.
            Core.Utils.AppLogger.Info(ex.Message);
        }
    }
    
    //캐릭터 클릭 시 해당 캐릭터에 분노모드 실행
    private void UseRageMode(GameObject go)
    {
        if (isCharing == false)
            return;
        
        // Rage mode begins on the first player unit whose data index matches this slot; if none
        // matches, nothing happens.
        UnitList unitList = Global.Manager.Battle.Now.GetUnitList(App.Enum.UNIT_GROUP.PLAYER);

        for (int i = 0, iMax = unitList.Count; i < iMax; i++)
        {
            if (unitList[ i ].Data.Idx == unit.Base.Idx)
            {
                Global.Manager.Battle.Now.BeginRageMode(unitList[ i ]);
                break;
            }
        }
    }
}
