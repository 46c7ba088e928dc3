/*
 * Binds a character index to a party icon object: Init shows the character's icon and grade, or
 * hides the object for index 0. The transform given on the first Init is kept and searched for its
 * nodes. Later calls reuse it and ignore the argument.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using App;
using App.UI;

public class DgPartyItem
{
    private int charIdx;
    private UISprite charIconSprite;
    private UILabel charGradeLabel;
    private Unit unit;

    private Dictionary<string, UnityNode> nodesGrp;

    private Transform parentObj;

    public void Init(int charIdx, Transform objectTrans = null)
    {
        if (nodesGrp == null)
        {
            this.parentObj = objectTrans;
            this.SetObject(objectTrans);

        }

        // Index 0 hides the slot and leaves the earlier unit in place.
        if (charIdx == 0)
        {
            parentObj.gameObject.SetActive(false);
            return;
        }

        this.parentObj.gameObject.SetActive(true);

        this.charIdx = charIdx;
        this.unit = Global.Manager.UI.Data.Unit[charIdx];

        this.SetData();
    }

    private void SetObject(Transform objectTrans)
    {
        nodesGrp = Global.Manager.UI.Util.GetAllChild(objectTrans);
        this.charIconSprite = nodesGrp["SPCharterIcon"].Sprite;
        this.charGradeLabel = nodesGrp["LBGrade"].Label;
    }

    private void SetData()
    {
        // Unity's object bool test skips a missing or destroyed widget.
        if (charGradeLabel)
        {
            this.charGradeLabel.text = this.unit.Base.Grade.ToString();
        }

        if (charIconSprite)
        {
            this.charIconSprite.spriteName = Global.Manager.UI.Util.GetCharcterIcon(unit.Base.Idx);
        }
    }

}
