/*
 * Unit controller that defers to PC for setup, reset and stepping, and only changes how the bOnly
 * flag reaches target finding.
 */
using System.Collections;

using UserData = App.Data;
using Enum = App.Enum;

using App.Game;

namespace App.Unit
{
public class DinoUnit : PC
{
    public DinoUnit()
    {
    }

    public override void Init(UserData.Unit unit, GameMode manager)
    {
        base.Init(unit, manager);
    }

    public override void Reset(GameMode mgr)
    {
        base.Reset(mgr);
    }

    protected override IEnumerator GetNext()
    {
        return base.GetNext();
    }

    override protected void FindTarget(bool bOnly = false )
    {
        // With no pending skill, the caller's bOnly is passed through; with one, it is ignored and
        // false is passed.
        if( pSkill == null )
        {
            base.FindTarget(bOnly);
            return;
        }

        base.FindTarget(false);
    }
}

}
