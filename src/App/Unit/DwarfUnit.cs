/*
 * Unit controller that, on its first step, summons a minion for its active skill with SeqNo 5 and
 * then hands stepping to PC's sequence. For a skill with SeqNo 4 it targets a friend rather than
 * an enemy: the lowest-HP ground unit in its own group that is not standing by and lacks the
 * skill's buff group. If none qualifies, it moves to the next skill and idles. Any exception
 * during target finding is swallowed.
 */
using System;
using Core.Utils;
using UserData = App.Data;
using Enum = App.Enum;
using System.Collections;
using TBL.Data;
using Table;
using App.Game;

namespace App.Unit
{

public class DwarfUnit : PC
{
    protected Summon summon;

    #region methods
    public DwarfUnit()
    {
    }

    public override void Init(UserData.Unit unit, GameMode manager)
    {
        base.Init(unit, manager);
    }

    public override void Reset(GameMode mgr)
    {
        base.Reset(mgr);
        
        summon = null;
    }
    #endregion methods

    protected override IEnumerator GetNext()
    {
        UserData.Unit.CActive summon = null;
        // When several actives have SeqNo 5, the last one enumerated is kept.
        using (System.Collections.Generic.Dictionary<int, UserData.Unit.CActive>.Enumerator it = unit.Active.GetEnumerator())
        {
            
            while (it.MoveNext())
            {
                if (it.Current.Value.Desc.SeqNo == 5)
                {
                    summon = it.Current.Value;
                }
            }
        }

        // 미니몹 소환
        if (summon != null)
        {
            // The skill's KeyEvent(0) and Parameter(0) are passed to AddSummon as ints, and the
            // summoned unit's data then carries this skill as its active skill.
            var enemy = manager.AddSummon(this, (int)summon.Desc.KeyEvent(0), (int)summon.Desc.Parameter(0));
            ((App.Data.NPC)enemy.Data).ActiveSkill = summon;
        }

        // Replacing iNext makes the following NextTick step PC's sequence, so this summon runs
        // only on the first step of each freshly created iterator.
        iNext = GetNext_();
        yield return null;
    }

    IEnumerator GetNext_()
    {
        return base.GetNext();
    }

    override protected void FindTarget(bool bOnly = false )
    {
        try
        {
            // if no active skill, just general target finding process.
            if( pSkill == null )
            {
                base.FindTarget(bOnly);
                return;
            }

			if (pSkill.Desc.SeqNo != 4)
			{
                base.FindTarget(false);
                return;
            }
			
			var friends = manager.GetUnitList(unit.Group);
			// A null list leaves target and state untouched.
			if (friends == null)
			{
				return;
			}

			friends.Sort(CompareHP);

			// This is the first buff entry for the skill's BuffPar(0). Only its BuffGroup is used,
			// to skip friends already carrying that buff.
			var buff = Singleton<Table.Manager>.Inst.GenData.Buff[(int)pSkill.Desc.BuffPar(0)][0];

			GameUnit find = null;

			for (int i = 0; i < friends.Count; i++)
			{
				var friend = friends[i];

                // 대기중이면 넘어가기
                if (friend.Data.IsStandBy == true) continue;

				// 공중 유닛일 경우에는 패쓰
				if (friend.Data.Desc.AirGround == Enum.UNIT_TYPE_AIRGROUND.AIR) continue;


				// 버프 받고 있으면 패쓰
				if (friend.Buffs.FindBuffGroup(buff.BuffGroup) >= 0) continue;

				find = friend;
				break;
			}

			if (find == null)
			{
                NextSkill();
                SetAni(Enum.UNIT_ANI.IDLE);
                SetState(Enum.UNIT_STATE.IDLE);
            }
			else
			{
				// The friend becomes the target, and the attack begins on it as on any enemy
				// target.
				target = find;
				SetState(Enum.UNIT_STATE.ATTACK_BEGIN);
			}
        }
        catch(Exception)
        {

        }
    }

	/// <summary>
	/// Never returns 0: equal HP compares as x greater. Sort still yields friends in ascending
	/// NowHP.
	/// </summary>
	public int CompareHP(GameUnit x, GameUnit y)
	{
		if (x.NowHP < y.NowHP)
		{
			return -1;
		}

		return 1;
	}
	/// <summary>
	/// Long-range units come before others, and units of the same attack type are ordered by HP.
	/// </summary>
	public int CompareAtkType(GameUnit x, GameUnit y)
	{
		if (x.Data.Desc.Type1 == y.Data.Desc.Type1)
		{
			return CompareHP(x, y);
		}

		if (x.Data.Desc.Type1 == App.Enum.UNIT_TYPE_ATK.LONG)
		{
			return -1;
		}
		
		return 1;
	}
}

}
