using App;
using App.Enum;
using App.Net;
using Core.Utils;
using System;
using System.Collections.Generic;
using Table;
using UnityEngine;

/// <summary>
/// Confirmation panel for releasing a pet. Init takes the pet id, the RewardList to preview and a
/// callback, in that order, then draws the pet icon and one pooled reward row per entry. Confirming
/// runs the callback and then closes, and every close path also hides the GameObject.
/// </summary>
public class PetReleasePanel : TSBasePanel
{
    [SerializeField] private UISprite spritePetIcon;
    [SerializeField] private UIGrid gridReward;
    [SerializeField] private GameObject objRewardItemSource;

    private long petId;
    private RewardList rewardList;
    private Action onRelease;

    private List<PetReleaseRewardItem> rewardItemUIs = new List<PetReleaseRewardItem>();

    private void Awake()
    {
        objRewardItemSource.SetActive(false);
    }

    public override void Init(UI_PANEL panel, params object[] data)
    {
        base.Init(panel, data);

        petId = (long)data[0];
        rewardList = (RewardList)data[1];
        onRelease = (Action)data[2];

        SetUI();
    }

    private void SetUI()
    {
        PetUtil.SetPetIcon(petId, spritePetIcon);

        // Rows from an earlier opening go back to the pool so a reused panel shows only the
        // current rewards.
        rewardItemUIs.ForEach(rewardItem => SimplePool.Despawn(rewardItem.gameObject));
        rewardItemUIs.Clear();

        foreach (var reward in rewardList)
        {
            var rewardItemUI = SimplePool.Spawn(objRewardItemSource, Vector3.zero, Quaternion.identity).GetComponent<PetReleaseRewardItem>();
            rewardItemUI.transform.SetParent(gridReward.transform, false);
            rewardItemUI.transform.SetAsLastSibling();
            rewardItemUI.gameObject.SetActive(true);
            rewardItemUI.Init(reward);

            rewardItemUIs.Add(rewardItemUI);
        }

        gridReward.Reposition();
    }

    public void OnClickReleaseButton()
    {
        // The callback runs before the panel closes.
        onRelease();

        EndPanel();
    }

    public override void EndPanel()
    {
        base.EndPanel();

        transform.gameObject.SetActive(false);
    }

    public override void EndPanel(bool isActive)
    {
        // Both overloads call the parameterless base EndPanel and then hide the object.
        base.EndPanel();

        transform.gameObject.SetActive(false);
    }

    public override void ClickCloseBtn(GameObject go)
    {
        EndPanel();
    }
}
