using System.Collections.Generic;
using UnityEngine;
using App.Enum;
using App.UI;
using TBL.Data;

/// <summary>
/// Skill view of the hero screen: the character's skills (actives that are skills, passives and the
/// stand-by skill), each with its level, the karma for the next level and a level-up button. A
/// skill is locked until the hero's grade reaches its open grade, and stops at its max level. It is a
/// plain class that drives the GameObject passed to the constructor; the rows sit in the grid that is
/// its first child.
/// </summary>
public class SkillList
{
    private GameObject parent;
    private UIGrid grid;
    private List<GameObject> prefabPool = new List<GameObject>();
    private List<Skill> nowList = new List<Skill>();
    private int charIdx;

    public SkillList(GameObject parent)
    {
        this.parent = parent;
        grid = parent.transform.GetChild(0).GetComponent<UIGrid>();
    }

    public void Init(int charIdx)
    {
        this.charIdx = charIdx;
        SetSkillList();

        for (int i = prefabPool.Count; i < nowList.Count; i++)
        {
            GameObject go = Global.Manager.Resource.LoadUiResource("UI/Character/SkillItem");
            Global.Manager.UI.Util.SetChild(grid.gameObject, go);
            prefabPool.Add(go);
        }

        for (int i = 0; i < prefabPool.Count; i++)
        {
            prefabPool[i].SetActive(i < nowList.Count);
        }

        UpdateAsset();
        grid.Reposition();
    }

    public void OnActive()
    {
        parent.SetActive(true);
    }

    public void DisActive()
    {
        parent.SetActive(false);
    }

    /// <summary>
    /// Redraws every row; karma decides which level-up buttons are on.
    /// </summary>
    public void UpdateAsset()
    {
        for (int i = 0; i < nowList.Count; i++)
        {
            SetItem(prefabPool[i], i);
        }
    }

    private void SetSkillList()
    {
        nowList.Clear();
        var genData = Core.Utils.Singleton<Table.Manager>.Inst.GenData;

        if (genData.Active.ContainsKey(charIdx))
        {
            foreach (CActive active in genData.Active[charIdx])
            {
                if (active.IsSkill != 0)
                {
                    nowList.Add(new Skill(active));
                }
            }
        }

        if (genData.Passive.ContainsKey(charIdx))
        {
            foreach (CPassive passive in genData.Passive[charIdx])
            {
                nowList.Add(new Skill(passive));
            }
        }

        if (genData.Standby.ContainsKey(charIdx))
        {
            nowList.Add(new Skill(genData.Standby[charIdx]));
        }
    }

    private void SetItem(GameObject go, int index)
    {
        Dictionary<string, UnityNode> nodes = Global.Manager.UI.Util.GetAllChild(go.transform);
        Skill skill = nowList[index];
        Unit unit = Global.Manager.UI.Data.Unit[charIdx];

        go.name = skill.seqNo.ToString();
        nodes["SPSkillIcon"].Sprite.spriteName = skill.skillIcon;
        nodes["LBSkillName"].Label.text = skill.name;
        nodes["LBSkillDesc"].Label.text = skill.desc;
        nodes["LBSkillLevel"].Label.text = "Lv." + (skill.level < 0 ? 0 : skill.level);

        // The cost is -1 at the max level.
        bool isMax = skill.cost < 0;
        bool isLock = !unit.isHave || unit.Base.Grade < skill.openGrade;

        nodes["GOMaxGrp"].GameObject.SetActive(isMax);
        nodes["GOLockGrp"].GameObject.SetActive(!isMax && isLock);
        nodes["GOUpBtn"].GameObject.SetActive(!isMax && !isLock);

        if (isMax)
            return;

        if (isLock)
        {
            nodes["LBOpenGrade"].Label.text = skill.openGrade.ToString();
            return;
        }

        nodes["LBCost"].Label.text = skill.cost.ToDisplay();
        nodes["GOUpBtn"].GameObject.GetComponent<UIButton>().isEnabled = Global.Data.User.Assets[ASSET.KARMA].CheckCost(skill.cost);
        UIEventListener.Get(nodes["GOUpBtn"].GameObject).onClick = delegate (GameObject btn)
        {
            ClickSkillUp(index);
        };
    }

    /// <summary>
    /// Skill.SkillUp spends the karma and raises the level; the karma change redraws the list
    /// through the panel's UpdateAsset.
    /// </summary>
    private void ClickSkillUp(int index)
    {
        if (index >= nowList.Count)
            return;

        if (nowList[index].SkillUp())
        {
            SetItem(prefabPool[index], index);
        }
    }
}
