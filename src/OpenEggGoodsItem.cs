/*
 * Shows one reward cell of an egg-opening result: it marks a pet reward as captured or released
 * and fills the icons, title and grade effect to match. Init caches the child nodes by name on the
 * first call, derives the state from the reward, hides leftover grade effects and then runs
 * SetData. SetData calls SetIcon, SetNameLabel and SetParticel, which all read the stored reward
 * and state. ClearData drops the reward so that idx reports -1 until the next Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenEggGoodsItem : MonoBehaviour {
    public enum EggItemState {
        Invalid = 0,    /// 없음
        Captured = 1,   /// 포획
        Released = 2,   /// 미포획
    }

    /// <summary>
    /// Child nodes keyed by name, filled once on the first Init and reused after that, so every
    /// lookup such as "SPIcon" or "GOEffectGrp" needs a child of that name under this transform.
    /// </summary>
    private Dictionary<string, App.UI.UnityNode> nodes;

    private EggOpenPanel.BoxGoods reward;
    private UIAtlas atlas;
    [SerializeField] private GameObject capturedSet;
    [SerializeField] private GameObject releasedSet;

    /// <summary>
    /// Set by Init on every call; it stays Invalid for non-pet rewards, which hides both icon sets
    /// and matches no case in the switches below.
    /// </summary>
    private EggItemState itemState;

    public EFUIPartclePlay partclePlay;
    public GameObject partcleArtifact;
    public GameObject partcleLegendary;
    public GameObject particleHoly;

    /// <summary>
    /// Returns -1 before the first Init and after ClearData has dropped the reward.
    /// </summary>
    public int idx {
        get
        {
            if (reward == null) return -1;
            return reward.idx;
        }
    }

    public void Init(EggOpenPanel.BoxGoods reward) {
        // The null check makes the child scan and the partclePlay creation run only on the first
        // Init of this object, even when it is initialised again for another reward.
        if (nodes == null) {
            nodes = Global.Manager.UI.Util.GetAllChild(transform);

            partclePlay = new EFUIPartclePlay(nodes["GOEffectGrp"].transform, "Effects/UI/eff_box_open");
        }

        itemState = EggItemState.Invalid;
        // A pet reward with a count of 0 or less is shown as released and a positive count as
        // captured; for example, type PET with count 1 gives Captured.
        if (reward.type == (int)App.Enum.REWARD_TYPE.PET && reward.count <= 0) {
            itemState = EggItemState.Released;
        }
        else if (reward.type == (int)App.Enum.REWARD_TYPE.PET && reward.count > 0) {
            itemState = EggItemState.Captured;
        }

        // Grade effects from an earlier use are hidden here, so only the one SetParticel picks is
        // active afterwards.
        if (partcleArtifact != null)
            partcleArtifact.SetActive(false);
        if (partcleLegendary != null)
            partcleLegendary.SetActive(false);
        if (particleHoly != null)
            particleHoly.SetActive(false);

        // The reward has to be stored before SetData, because the three setters read this field
        // rather than the parameter.
        this.reward = reward;
        SetData();
    }

    public void ClearData() {
        reward = null;
    }

    private void SetData() {
        SetIcon();
        SetNameLabel();
        SetParticel();
    }

    private void SetIcon() {
        // Exactly one set is shown for a pet reward, and neither is shown for Invalid.
        capturedSet.SetActive(itemState == EggItemState.Captured);
        releasedSet.SetActive(itemState == EggItemState.Released);

        switch (itemState)
        {
            case EggItemState.Captured:
                // For a captured pet, reward.value is the user's pet id; the table row comes from
                // petData.Idx and the dealer comes from the inventory entry under the same id.
                App.Data.Pet petData = Global.Data.User.GetPet(reward.value);

                nodes["SPIcon"].Sprite.spriteName = PetUtil.GetGradeIconName(reward.value);
                nodes["SPBg"].Sprite.color = Global.Manager.UI.Data.GradeInfo[petData.Grade].icon;
                nodes["SPPetIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Pets[petData.Idx].PetIcon;
                App.Net.Pet userData = Global.Data.User.PetInven[reward.value];
                // Dealer ids above Heroine are read from the Helper table and the rest from the
                // Character table; the released branch uses the same split but takes the
                // CharacterIconClose sprite.
                if (userData.preferredDealer > (int)App.Enum.CharacterCategory.Heroine)
                    nodes["SPCharacterIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Helper[userData.preferredDealer].CharacterIcon;
                else
                    nodes["SPCharacterIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Character[userData.preferredDealer].CharacterIcon;

                break;

            case EggItemState.Released:
                // For a released pet, reward.value holds the table pet id itself, converted to
                // int, and the dealer comes from reward.dealer instead of the user's inventory.
                nodes["SPPetIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Pets[System.Convert.ToInt32(reward.value)].PetIcon;

                if (reward.dealer > (int)App.Enum.CharacterCategory.Heroine)
                    nodes["SPCharacterIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Helper[reward.dealer].CharacterIconClose;
                else
                    nodes["SPCharacterIcon"].Sprite.spriteName = Table.Manager.Inst.Reader.Character[reward.dealer].CharacterIconClose;
                break;
        }
    }

    private void SetNameLabel() {
        switch (itemState)
        {
            case EggItemState.Captured:       // 포획
                nodes["LBTitle"].GameObject.SetActive(true);
                App.Data.Pet petData = Global.Data.User.GetPet(reward.value);

                string name = string.Empty;

                // The title shows the table name and the localized grade name on two lines.
                name += Table.Manager.Inst.Reader.Pets[petData.Idx].Name + "\n";
                name += PetUtil.GetLocalizedGradeName(reward.value);
                nodes["LBTitle"].Label.text = name;
                break;

            case EggItemState.Released:       // 미포획
                nodes["LBTitle"].GameObject.SetActive(false);
                break;
        }
    }

    private void SetParticel() {
        if (itemState == EggItemState.Captured)
        {
            App.Data.Pet petData = Global.Data.User.GetPet(reward.value);

            // Only Epic, Relic and Unique grades get an effect; any other grade leaves all three
            // hidden, as Init left them.
            switch (petData.Grade)                      // 펫 등급에 따른 파티클 세팅
            {
                case (int)App.Enum.PET_GRADE.Epic:      // legendary
                    // Each effect is loaded on first need, parented under GOEffectGrp and kept in
                    // its field, so later uses of this object only switch it on again.
                    if (partcleLegendary == null) {
                        partcleLegendary = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_legendary", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, partcleLegendary);
                    }
                    partcleLegendary.SetActive(true);
                    break;

                case (int)App.Enum.PET_GRADE.Relic: // 유물급
                    if (partcleArtifact == null) {
                        partcleArtifact = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_artifact", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, partcleArtifact);
                    }
                    partcleArtifact.SetActive(true);
                    break;

                case (int)App.Enum.PET_GRADE.Unique:
                    if (particleHoly == null) {
                        particleHoly = Global.Manager.Resource.LoadUiResource("Effects/UI/eff_item_holy", true);
                        Global.Manager.UI.Util.SetChild(nodes["GOEffectGrp"].GameObject, particleHoly);
                    }
                    particleHoly.SetActive(true);
                    break;
            }
        }
    }
}
