/*
 * Shows one pet's icon, name, level and extra (non-base) passive effects, together with the user's
 * change-drug count and the cost of one effect change. Init expects data[0] to be the pet id and
 * data[1] to be the callback that the change button runs. The panel only displays and forwards the
 * click; the opener performs the change. When the opener later calls Refresh, the grade-up
 * particles play if the change-drug count differs from the last value the panel saw. UpdateAsset
 * reacts only to the CHANGE_DRUG asset, updating the count and the cost state.
 */
using App.Enum;
using TBL.Data;
using App.Net;
using Core.Utils;
using TBL;
using Table;
using System.Collections.Generic;
using System.Linq;
using Core;
using System;
using App;
using UnityEngine;

public class PetChangeEffectPanel : TSBasePanel
{
    #region Attributes, Member
    /// <summary>
    /// UI children looked up by name; a missing name throws on lookup.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;     // UI 노드 모음
    [SerializeField]
    private GameObject[] objEffects = null;
    [SerializeField]
    private GameObject objParticleGrp = null;

    private long petId = 0;
    private Action onChangeEffect = null;

    /// <summary>
    /// Last seen change-drug count, compared in SetParticles to detect that a change consumed
    /// drugs.
    /// </summary>
    private long prevChangeDrug = 0;
    private List<ParticleSystem> particles = null;
    #endregion Attributes, Member



    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        petId = (long)data[0];
        onChangeEffect = (Action)data[1];

        // Taken before the first Refresh so opening the panel does not play the particles.
        prevChangeDrug = Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value.LongValue();
        nodes = Global.Manager.UI.Util.GetAllChild(mainPanel.transform);
        transform.gameObject.SetActive( true ); 

        Refresh();
    }

    public void Refresh()
    {
        InitGo();
    }

    public override void UpdateAsset(ASSET type)
    {
        if(type == ASSET.CHANGE_DRUG)
        {
            SetAsset();
            SetChangeBtn();
        }
    }

    private void InitGo()
    {
        SetPetInfo();
        SetAsset();
        SetEvent();
        SetChangeBtn();
        SetParticles();
    }

    private void SetPetInfo()
    {
        Pet pet = Global.Data.User.PetInven[petId];
        TBL.Data.CPets petTable = Singleton<Table.Manager>.Inst.Reader.Pets[pet.idx];

        PetUtil.SetPetIcon(petId, nodes["SPPetIcon"].Sprite);
        nodes["LBPetLevel"].Label.text = "Lv." + pet.level.ToInt();
        nodes["LBPetName"].Label.text = petTable.Name;

        // Hide every row first so rows from a previous pet or effect set do not linger.
        Array.ForEach(objEffects, (GameObject obj) => {
            obj.SetActive(false);
        });

        pet.passiveList.Where(effect => !effect.baseSkill).ForEach((effect, index) => {
            // Effects past the last row, or whose id is missing from the passive table, are
            // skipped, and their row stays hidden.
            if(objEffects.Length <= index)
            {
                return;
            }
            if(!Singleton<Table.Manager>.Inst.Reader.PetsPassive.ContainsKey(effect.id))
            {
                return;
            }

            var target = (STAT_TARGET)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Target;
            var stat = (STATS)Singleton<Table.Manager>.Inst.Reader.PetsPassive[effect.id].Type;

            var go = objEffects[index];
            go.SetActive(true);

            go.transform.Find("Type").GetComponent<UILabel>().text = PetUtil.GetStatTypeString(target, stat);
            go.transform.Find("Value").GetComponent<UILabel>().text = PetUtil.GetStatValueString(target, stat, effect.value);
        });
    }

    public void SetAsset()
    {
        nodes["LBCurrentChangeDrugCount"].Label.text = Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value.ToDisplay();
    }

    private void SetEvent()
    {
        UIEventListener.Get(nodes["GOCloseBtn"].GameObject).onClick = ClosePanel;
    }

    private void SetChangeBtn()
    {
        int cost = PetUtil.GetChangeEffectCost(petId);
        // Plain assignment replaces the handler, so repeated calls do not stack clicks.
        UIEventListener.Get(nodes["GOEffectChangeBtn"].GameObject).onClick = ClickChangeEffectBtn;

        nodes["LBChangeDrugCost"].Label.text = (0 < cost) ? cost.ToString() : "-";
        // The overlay shows only when the cost is positive and the drugs held are fewer: cost 3
        // with 2 held shows it, cost 3 with 3 held does not.
        nodes["GOInactiveGrp"].GameObject.SetActive(0 < cost && Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value < (Core.BigInt.BigInteger)cost);
    }

    private void SetParticles()
    {
        // The prefab is instantiated once, on first use; its child particle systems are cached and
        // replayed on later refreshes.
        if(particles == null)
        {
            particles = new List<ParticleSystem>();

            var prefab = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_UI_gradeup", true);
            Transform parent = NGUITools.AddChild(objParticleGrp, prefab).transform;

            for(int i = 0, max = parent.childCount; i < max; i++)
            {
                particles.Add(parent.GetChild(i).GetComponent<ParticleSystem>());
            }
        }
        
        // For example, a snapshot of 5 and a current count of 4 plays every cached particle and
        // moves the snapshot to 4.
        if(prevChangeDrug != Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value.LongValue())
        {
            prevChangeDrug = Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value.LongValue();

            foreach(var par in particles)
            {
                par.Play();
            }
        }
    }

    private void ClosePanel(GameObject go)
    {
        EndPanel();
    }

    private void ClickChangeEffectBtn(GameObject go)
    {
        onChangeEffect();
    }
}
