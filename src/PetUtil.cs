using System.Linq;
using App.Enum;
using App.Net;
using Core.Utils;

/// <summary>
/// Static helpers over the pet tables (Pets, PetsLvUp, Pet_Grade, Pet_EggUpgrade) and the player's
/// pets; a pet is given by its id in Global.Data.User.PetInven, which must hold it.
/// </summary>
public static class PetUtil
{
    private static Pet GetPet(long petId)
    {
        return Global.Data.User.PetInven[petId];
    }

    private static int GetGrade(long petId)
    {
        return GetPet(petId).grade.ToInt();
    }

    /// <summary>
    /// The grade is zero-padded to two digits, so grade 4 (S) gives "pet_grade_04".
    /// </summary>
    public static string GetGradeIconName(long petId)
    {
        return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("pet_grade_"), GetGrade(petId).ToString("00")));
    }

    /// <summary>
    /// Name plate behind the pet's name, coloured by grade: grade 4 gives "pet_name_bg_04".
    /// </summary>
    public static string GetPetNameBackgroundIconName(long petId)
    {
        return StringBuilderManager.GetStr(StringBuilderManager.Add(StringBuilderManager.Str("pet_name_bg_"), GetGrade(petId).ToString("00")));
    }

    public static string GetLocalizedGradeName(long petId)
    {
        return ToLocalizedGradeName((PET_GRADE)GetGrade(petId));
    }

    /// <summary>
    /// Text key by grade name, e.g. PET_GRADE.S reads "UI_PetGrade_S".
    /// </summary>
    public static string ToLocalizedGradeName(PET_GRADE grade)
    {
        return Global.Manager.UI.Util.UIText("UI_PetGrade_" + grade);
    }

    /// <summary>
    /// The same stat names as weapons and characters (UI.Data.StatsName); a pair with no name shows
    /// the stat's enum name.
    /// </summary>
    public static string GetStatTypeString(STAT_TARGET target, STATS stat)
    {
        var names = Global.Manager.UI.Data.StatsName;
        if (!names.ContainsKey(target) || !names[target].ContainsKey(stat))
        {
            return stat.ToString();
        }
        return Global.Manager.UI.Util.UIText(names[target][stat]);
    }

    /// <summary>
    /// Pet effects are rates like weapon effects: with the "%" unit 0.05 shows as "5%", otherwise the
    /// value with up to three decimals and the unit (seconds...).
    /// </summary>
    public static string GetStatValueString(STAT_TARGET target, STATS stat, float value)
    {
        string unit = Global.Manager.UI.Data.StatsUnitInfo.Get(target, stat, App.UI.Data.STATS_UNIT_TYPE.WEAPON, 0);
        if (unit == "%")
        {
            return (value * 100f).ToString("0.##") + "%";
        }
        return value.ToString("0.###") + unit;
    }

    /// <summary>
    /// The level cap of the pet's grade (Pet_Grade.LvCap).
    /// </summary>
    public static int GetMaxLevel(long petId)
    {
        return Singleton<Table.Manager>.Inst.Reader.Pet_Grade[GetGrade(petId)].LvCap;
    }

    public static bool IsMaxLevel(long petId)
    {
        return GetPet(petId).level.ToInt() >= GetMaxLevel(petId);
    }

    /// <summary>
    /// Pet food for the next level: the PetsLvUp row of the current level, column grade - 1 (as
    /// PetReleaseReward.ChangeDrugReward). 0 at the level cap or when the table has no cost for it.
    /// </summary>
    public static int GetLevelUpCost(long petId)
    {
        if (IsMaxLevel(petId))
        {
            return 0;
        }

        Pet pet = GetPet(petId);
        var table = Singleton<Table.Manager>.Inst.Reader.PetsLvUp;
        int level = pet.level.ToInt();
        int column = pet.grade.ToInt() - 1;
        if (!table.ContainsKey(level) || column < 0 || table[level].PetFoodLength <= column)
        {
            return 0;
        }
        return table[level].PetFood(column);
    }

    /// <summary>
    /// Below the cap, with a cost, and with that much pet food held.
    /// </summary>
    public static bool CanLevelUp(long petId)
    {
        int cost = GetLevelUpCost(petId);
        if (cost <= 0)
        {
            return false;
        }
        return Global.Data.User.Assets[ASSET.PET_FOOD].Value >= cost;
    }

    /// <summary>
    /// Change drugs for one reroll of the added (non-base) effects: Pet_Grade.ChangeDrugCost of the
    /// pet's grade. 0 when the pet has no added effect to reroll or its grade has no cost.
    /// </summary>
    public static int GetChangeEffectCost(long petId)
    {
        Pet pet = GetPet(petId);
        if (pet.passiveList == null || !pet.passiveList.Any(passive => !passive.baseSkill))
        {
            return 0;
        }
        return Singleton<Table.Manager>.Inst.Reader.Pet_Grade[pet.grade.ToInt()].ChangeDrugCost;
    }

    public static bool CanChangeEffect(long petId)
    {
        int cost = GetChangeEffectCost(petId);
        if (cost <= 0)
        {
            return false;
        }
        return Global.Data.User.Assets[ASSET.CHANGE_DRUG].Value >= cost;
    }

    /// <summary>
    /// Whether the saved weapon deck (Decks key = DECK_SLOT value) keeps this pet on one of its units.
    /// </summary>
    public static bool IsEquippedDeck(int deck, long petId)
    {
        var decks = Global.Data.User.Decks;
        if (decks == null || !decks.ContainsKey(deck) || decks[deck]._savedPets == null)
        {
            return false;
        }
        return decks[deck]._savedPets.Values.Any(saved => saved._nPetId == petId);
    }

    /// <summary>
    /// Normal eggs are the boxes an egg potion can upgrade, i.e. the keys of Pet_EggUpgrade; other
    /// pet boxes are relics.
    /// </summary>
    public static bool IsNormalEgg(int boxId)
    {
        return Singleton<Table.Manager>.Inst.Reader.Pet_EggUpgrade.ContainsKey(boxId);
    }

    /// <summary>
    /// False for 0 (no pet) and for ids the player does not hold.
    /// </summary>
    public static bool isLeader(long petId)
    {
        if (!Global.Data.User.PetInven.ContainsKey(petId))
        {
            return false;
        }
        return GetPet(petId).leader;
    }

    /// <summary>
    /// A hatched pet goes to its preferred dealer, so hatching needs a free slot with every hero and
    /// helper. Returns the idx of the first one whose pets fill its open slots
    /// (CONST DefaultPetSlotCount + unlocked slots), or 0 when all have room.
    /// </summary>
    public static int HasFullPetSlot()
    {
        int defaultSlots = (int)Singleton<Table.Manager>.Inst.Reader.CONST["DefaultPetSlotCount"].Value;

        foreach (var character in Global.Data.User.CharacterInven.Values)
        {
            if (CountPets(character.idx) >= defaultSlots + character.petSlotUnlockCount)
            {
                return character.idx;
            }
        }

        foreach (var helper in Global.Data.User.HelperInven.Values)
        {
            if (CountPets(helper.idx) >= defaultSlots + helper.petSlotUnlockCount)
            {
                return helper.idx;
            }
        }

        return 0;
    }

    private static int CountPets(int dealer)
    {
        return Global.Data.User.PetInven.Values.Count(pet => pet.preferredDealer == dealer);
    }

    /// <summary>
    /// The pet's icon from its Pets row (atlas "Atlas/Common/" + AtlasName); sizing is left to the
    /// caller.
    /// </summary>
    public static void SetPetIcon(long petId, UISprite sprite)
    {
        TBL.Data.CPets petTable = Singleton<Table.Manager>.Inst.Reader.Pets[GetPet(petId).idx];
        sprite.atlas = Global.Manager.UI.Data.AtlasPool.Get("Atlas/Common/" + petTable.AtlasName);
        sprite.spriteName = petTable.PetIcon;
    }

    /// <summary>
    /// The icon of the planet the pet was born on; hidden for a pet from no planet.
    /// </summary>
    public static void SetPlanetIcon(long petId, UISprite sprite)
    {
        int planetIndex = GetPet(petId).birthPlanetIndex;
        bool fromPlanet = Singleton<Table.Manager>.Inst.Reader.Planet.ContainsKey(planetIndex);
        sprite.gameObject.SetActive(fromPlanet);
        if (fromPlanet)
        {
            sprite.spriteName = Singleton<Table.Manager>.Inst.Reader.Planet[planetIndex].IconName;
        }
    }
}
