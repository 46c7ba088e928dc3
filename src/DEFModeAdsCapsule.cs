/*
 * Capsule for defense mode. Init draws one entry from the MineADCapsule table, weighted by Rate,
 * then shows the effect object for that entry's Type and hides the others. IsCollision reports
 * whether a point lies within a box 1 wide and 2 tall centered on the capsule.
 */
using App;
using App.Game;
using Core.Utils;
using System;
using System.Collections.Generic;
using TBL.Data;
using UnityEngine;

public class DEFModeAdsCapsule : MonoBehaviour
{
    [SerializeField]
    GameObject fxContainer;

    [SerializeField]
    GameObject[] fxList;

    public CMineADCapsule EffectData
    {
        get
        {
            return data;
        }
    }


    App.Game.DefenseBattle battle;
    CMineADCapsule data;


    public void Init()
    {
        data = new CMineADCapsule();
        battle = Global.Manager.Battle.DefenseBattle;
        
        // Total of all Rates, the upper bound of the draw.
        var rate = 0;

        var list = new List<CMineADCapsule>();

        foreach( var i in Singleton<Table.Manager>.Inst.Reader.MineADCapsule )
        {
            var temp = i.Value;
            rate += temp.Rate;
            list.Add(temp);
        }

        // 오름차순 Sorting
        list.Sort((x, y) =>
        {
            var re = 0;

            re = x.Rate.CompareTo(y.Rate);
            if (re != 0) return re;

            return re;
        });

        // Unity's int Range excludes the maximum, so the draw runs from 0 to total − 1; a total of
        // 0 gives 0.
        var randomValue = UnityEngine.Random.Range(0, rate);

        for ( var i = 0; i < list.Count; i++ )
        {
            // The draw is compared with a running sum of Rates. With 10, 30 and 60, a draw of 5
            // picks 10, a draw of 25 picks 30 and a draw of 45 picks 60.
            var rateVal = randomValue;
            if(rateVal < list[i].Rate)
            {
                data = list[i];
                break;
            }
            randomValue -= list[i].Rate;
        }

        // If no entry was picked, data is still the fresh object with a null ByteBuffer, and the
        // last entry, which has the highest Rate, is used.
        if (data.ByteBuffer == null) data = list[list.Count -1];

        fxList.ForEach(i => { i.SetActive(false); });

        // Type is 1-based: Type 1 shows fxList[0].
        if (data.ByteBuffer != null) fxList[data.Type - 1].SetActive(true);
    }


    public bool IsCollision( Vector3 pos )
    {
        var targetPos = this.transform.position;

        // The bounds are inclusive, so a point exactly 0.5 to either side still collides.
        if ( pos.x < targetPos.x - 0.5f || pos.x > targetPos.x + 0.5f )
        {
            return false;
        }

        if ( pos.y < targetPos.y - 1f || pos.y > targetPos.y + 1f )
        {
            return false;
        }

        return true;
    }
}
