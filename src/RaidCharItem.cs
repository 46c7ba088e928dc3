using System.Collections.Generic;
using UnityEngine;
using App.Game;

/// <summary>
/// Party portrait for one unit in the raid screen. A main member starts in battle; a stand-by
/// member shows its turn number until it enters the battle. A dead unit is greyed out, and tapping
/// a fighting unit starts its rage mode.
/// </summary>
public class RaidCharItem : MonoBehaviour
{
    private enum TYPE
    {
        BATTEL,
        DEAD,
        SUB_WAIT
    }

    private Dictionary<string, App.UI.UnityNode> nodes;
    private App.UI.Unit unit;
    private TYPE state;

    /// <summary>
    /// subOrder is the one-based turn of a stand-by member; main members pass -1.
    /// </summary>
    public void Init(App.UI.Unit unit, bool isMain, int subOrder)
    {
        // Nodes and the click handler are set up once, so a reused item does not stack handlers.
        if (nodes == null)
        {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);
            UIEventListener.Get(nodes["GOFaceIconGrp"].GameObject).onClick = UseRageMode;
        }
        gameObject.SetActive(true);

        this.unit = unit;
        SetGrade();

        if (isMain)
        {
            SetState(TYPE.BATTEL);
        }
        else
        {
            nodes["LBWaitNum"].Label.text = subOrder.ToString();
            SetState(TYPE.SUB_WAIT);
        }
    }

    /// <summary>
    /// Every item receives every death, so only the item whose unit matches reacts.
    /// </summary>
    public void DeadPc(int charIdx)
    {
        if (unit == null || unit.Base.Idx != charIdx)
            return;

        SetState(TYPE.DEAD);
    }

    /// <summary>
    /// A stand-by unit whose turn has come joins the fight.
    /// </summary>
    public void BattleEnterPC(int charIdx)
    {
        if (unit == null || unit.Base.Idx != charIdx)
            return;

        SetState(TYPE.BATTEL);
    }

    private void SetState(TYPE type)
    {
        state = type;

        nodes["SPIcon"].Sprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(unit.Base.Idx, type == TYPE.DEAD);
        nodes["GOBgGrp"].GameObject.SetActive(type == TYPE.BATTEL);
        nodes["GOWaitGrp"].GameObject.SetActive(type == TYPE.SUB_WAIT);
    }

    private void SetGrade()
    {
        // Grade 0 hides the grade badge instead of showing "0".
        if (unit.Grade == 0)
        {
            nodes["GOGradeGrp"].GameObject.SetActive(false);
        }
        else
        {
            nodes["GOGradeGrp"].GameObject.SetActive(true);
            nodes["LBGrade"].Label.text = unit.Grade.ToString();
        }
    }

    /// <summary>
    /// The raid itself checks that a rage charge is left; the unit is found by index in the player
    /// group, and nothing happens if it is not fighting.
    /// </summary>
    private void UseRageMode(GameObject go)
    {
        if (state != TYPE.BATTEL)
            return;

        UnitList unitList = Global.Manager.Battle.Now.GetUnitList(App.Enum.UNIT_GROUP.PLAYER);

        for (int i = 0, iMax = unitList.Count; i < iMax; i++)
        {
            if (unitList[i].Data.Idx == unit.Base.Idx)
            {
                Global.Manager.Battle.Now.BeginRageMode(unitList[i]);
                break;
            }
        }
    }
}
