// Stand-in for the game server (online service): the pet apis (level-up, slots, passive re-roll,
// release one and many, lock, equip, leader), the reward inventory (open boxes, hatch eggs one and
// many, egg grade-up one and all) and the pet mileage exchange. Pets are kept in the account's
// "pets" map by petId, boxes and eggs in "boxInven" (box id -> count).
using System.Collections.Generic;
using System.Numerics;
using App.Enum;
using LitJson;

namespace GameServer
{
	public partial class Api
	{
		void RegisterPets()
		{
			handlers["_pet_level_up"] = PetLevelUp;
			handlers["_pet_slot_unlock"] = PetSlotUnlock;
			handlers["_pet_change_passive_skills"] = PetChangePassiveSkills;
			handlers["_pet_release"] = PetRelease;
			handlers["_pet_release_multi"] = PetReleaseMulti;
			handlers["_pet_lock_unlock"] = PetLockUnlock;
			handlers["_pet_equip"] = PetEquip;
			handlers["_pet_change_leader"] = PetChangeLeader;
			handlers["_open_box"] = OpenBox;
			handlers["_egg_hatching"] = EggHatching;
			handlers["_egg_hatching_multi"] = EggHatchingMulti;
			handlers["_pet_egg_grade_up"] = PetEggGradeUp;
			handlers["_pet_egg_grade_up_all"] = PetEggGradeUpAll;
			handlers["_pet_mileage_exchange_pet"] = PetMileageExchangePet;
		}

		/// <summary>The pet's level-up: PetsLvUp[level].PetFood[grade - 1] pet food.</summary>
		void PetLevelUp(Call c)
		{
			Player p = c.Player;
			JsonData pet = Pet(p, c.Long("petId"));
			int level = J.Int(pet, "level");
			JsonData row = tables.Row("PetsLvUp", "Level", level);
			int cost = row == null ? 0 : Column(row, "PetFood", J.Int(pet, "grade") - 1);
			if (cost <= 0)
				throw new ApiError("__invalid_param");
			Spend(p, (int)ASSET.PET_FOOD, cost);
			pet["level"] = level + 1;
			c.Set("petLevel", level + 1);
			c.Set("petFood", p.AssetAck((int)ASSET.PET_FOOD, cost));
			c.Set("petPassives", Passives(pet));
		}

		/// <summary>One more pet slot for a hero or helper: Pet_Inven[count + 1].OpenDiamondCost diamonds.</summary>
		void PetSlotUnlock(Call c)
		{
			Player p = c.Player;
			int idx = c.Int("characterIdx");
			JsonData unit = p.Map("characters").ContainsKey(idx.ToString()) ? Unit(p, idx, false) : Unit(p, idx, true);
			int count = J.Int(unit, "petSlotUnlockCount");
			JsonData row = tables.Row("Pet_Inven", "Index", count + 1);
			if (row == null)
				throw new ApiError("__invalid_param");
			int cost = J.Int(row, "OpenDiamondCost");
			Spend(p, (int)ASSET.DIAMOND, cost);
			unit["petSlotUnlockCount"] = count + 1;
			c.Set("diamond", p.AssetAck((int)ASSET.DIAMOND, cost));
			c.Set("unlockCount", count + 1);
		}

		/// <summary>
		/// New added passives (the base skill kept) for Pet_Grade[grade].ChangeDrugCost change drugs:
		/// each added passive becomes the next non-leader PetsPassive row (the server's draw, made plain).
		/// </summary>
		void PetChangePassiveSkills(Call c)
		{
			Player p = c.Player;
			JsonData pet = Pet(p, c.Long("petId"));
			JsonData row = tables.Row("Pet_Grade", "Grade", J.Int(pet, "grade"));
			int cost = row == null ? 0 : J.Int(row, "ChangeDrugCost");
			Spend(p, (int)ASSET.CHANGE_DRUG, cost);
			List<int> ids = new List<int>();
			JsonData rows = tables.Rows("PetsPassive");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Int(rows[i], "IsLeader") == 0)
					ids.Add(J.Int(rows[i], "ID"));
			}
			JsonData passives = Passives(pet);
			for (int i = 0; i < passives.Count && ids.Count > 0; i++)
			{
				if (!J.Has(passives[i], "baseSkill") || !(bool)passives[i]["baseSkill"])
					passives[i]["id"] = ids[(ids.IndexOf(J.Int(passives[i], "id")) + 1) % ids.Count];
			}
			c.Set("changeDrug", p.AssetAck((int)ASSET.CHANGE_DRUG, cost));
			c.Set("petPassives", passives);
		}

		void PetRelease(Call c)
		{
			Player p = c.Player;
			JsonData rewards = J.Arr();
			c.Set("resultCode", Release(p, c.Long("petId"), rewards));
			c.Set("rewardList", rewards);
			c.Set("petMileages", p.Map("petMileages"));
		}

		void PetReleaseMulti(Call c)
		{
			Player p = c.Player;
			JsonData rewards = J.Arr();
			JsonData results = J.Arr();
			JsonData ids = J.Has(c.Request, "petIdList") ? c.Request["petIdList"] : J.Arr();
			for (int i = 0; i < ids.Count; i++)
			{
				JsonData r = J.Obj();
				r["petId"] = J.Long(ids[i]);
				r["resultCode"] = Release(p, J.Long(ids[i]), rewards);
				results.Add(r);
			}
			c.Set("releasedPetIdList", results);
			c.Set("rewardList", rewards);
			c.Set("petMileages", p.Map("petMileages"));
		}

		/// <summary>
		/// Release result code (0 released, 1 no such pet, 2 equipped); a released pet gives
		/// PetReleaseReward[level].ChangeDrugReward[grade - 1] change drugs.
		/// </summary>
		int Release(Player p, long petId, JsonData rewards)
		{
			JsonData pets = p.Map("pets");
			string key = petId.ToString();
			if (!pets.ContainsKey(key))
				return (int)App.Net.PetRelease.ResultCode.NOT_FIND_PET;
			JsonData pet = pets[key];
			if (J.Has(pet, "equip") && (bool)pet["equip"])
				return (int)App.Net.PetRelease.ResultCode.FAIL_EQUIPED_PET;
			pets.Remove(key);
			JsonData row = tables.Row("PetReleaseReward", "Level", J.Int(pet, "level"));
			int drug = row == null ? 0 : Column(row, "ChangeDrugReward", J.Int(pet, "grade") - 1);
			if (drug > 0)
			{
				p.AddAsset((int)ASSET.CHANGE_DRUG, drug);
				rewards.Add(Reward((int)REWARD_TYPE.CHANGE_DRUG, drug, 0));
			}
			return (int)App.Net.PetRelease.ResultCode.SUCCESS;
		}

		void PetLockUnlock(Call c)
		{
			Player p = c.Player;
			long petId = c.Long("petId");
			bool isLock = J.Has(c.Request, "isLock") && (bool)c.Request["isLock"];
			JsonData pets = p.Map("pets");
			c.Set("petId", petId);
			c.Set("isLock", isLock);
			if (!pets.ContainsKey(petId.ToString()))
			{
				c.Set("resultCode", (int)App.Net.PetLockUnlock.ResultCode.NOT_FIND_PET);
				return;
			}
			pets[petId.ToString()]["isLock"] = isLock;
			c.Set("resultCode", (int)App.Net.PetLockUnlock.ResultCode.SUCCESS);
		}

		/// <summary>
		/// The pet goes on its hero (preferredDealer), in place of the one it had; when that one led,
		/// the new pet leads (as the client's PC.EquipPet does).
		/// </summary>
		void PetEquip(Call c)
		{
			Player p = c.Player;
			long petId = c.Long("petId");
			JsonData pet = Pet(p, petId);
			int dealer = J.Int(pet, "preferredDealer");
			bool led = false;
			foreach (JsonData other in Values(p.Map("pets")))
			{
				if (J.Int(other, "preferredDealer") != dealer)
					continue;
				led |= J.Has(other, "leader") && (bool)other["leader"];
				other["equip"] = false;
				other["leader"] = false;
			}
			pet["equip"] = true;
			pet["leader"] = led;
			string key = dealer.ToString();
			JsonData map = p.Map("characters").ContainsKey(key) ? p.Map("characters") : p.Map("helpers");
			if (map.ContainsKey(key))
				map[key]["equipPetId"] = petId;
		}

		/// <summary>The pet becomes the account's one leader pet (petId 0: none leads).</summary>
		void PetChangeLeader(Call c)
		{
			Player p = c.Player;
			long petId = c.Long("petId");
			JsonData pet = petId > 0 ? Pet(p, petId) : null;
			foreach (JsonData other in Values(p.Map("pets")))
				other["leader"] = false;
			if (pet != null)
				pet["leader"] = true;
		}

		/// <summary>count boxes opened: the count left and what the boxes gave.</summary>
		void OpenBox(Call c)
		{
			Player p = c.Player;
			int boxID = c.Int("boxID");
			int count = c.Int("count");
			int left = TakeBoxes(p, boxID, count);
			// Each box gives its ArmsBox rows: EventType (a REWARD_TYPE) x RewardCountMin of ClassType[0].
			JsonData items = J.Arr();
			JsonData rows = tables.Rows("ArmsBox");
			for (int i = 0; i < rows.Count; i++)
			{
				JsonData r = rows[i];
				if (J.Int(r, "BoxID") == boxID)
					items.Add(RewardItem(J.Int(r, "EventType"), J.Has(r, "ClassType") && r["ClassType"].Count > 0 ? J.Int(r["ClassType"][0]) : 0, J.Int(r, "RewardCountMin") * count));
			}
			c.Set("count", left);
			c.Set("rewardList", Grant(p, items));
		}

		/// <summary>
		/// One egg hatched: a new pet of the first Pets row for the first hero with a free pet slot
		/// (CONST DefaultPetSlotCount + the hero's unlocked slots); PET_SLOT_FULL (1) when none has.
		/// </summary>
		void EggHatching(Call c)
		{
			Player p = c.Player;
			int boxID = c.Int("boxID");
			c.Set("petMileages", p.Map("petMileages"));
			JsonData pet = NewPet(p, boxID);
			if (pet == null)
			{
				c.Set("hatchingResult", (int)App.Net.EggHatching.Ack.EggHatchingResult.PET_SLOT_FULL);
				c.Set("count", Boxes(p, boxID));
				return;
			}
			int left = TakeBoxes(p, boxID, 1);
			p.Map("pets")[J.Str(pet["petId"])] = pet;
			c.Set("hatchingResult", (int)App.Net.EggHatching.Ack.EggHatchingResult.SUCCESS);
			c.Set("pet", pet);
			c.Set("count", left);
		}

		/// <summary>Each listed egg kind hatched count times, while heroes have free slots.</summary>
		void EggHatchingMulti(Call c)
		{
			Player p = c.Player;
			JsonData resultMap = J.Obj();
			JsonData eggs = J.Has(c.Request, "eggList") ? c.Request["eggList"] : J.Arr();
			for (int i = 0; i < eggs.Count; i++)
			{
				int boxID = J.Int(eggs[i], "boxID");
				JsonData petList = J.Arr();
				for (int n = J.Int(eggs[i], "count"); n > 0 && Boxes(p, boxID) > 0; n--)
				{
					JsonData pet = NewPet(p, boxID);
					if (pet == null)
						break;
					TakeBoxes(p, boxID, 1);
					p.Map("pets")[J.Str(pet["petId"])] = pet;
					petList.Add(pet);
				}
				JsonData r = J.Obj();
				r["petList"] = petList;
				r["releasedPetInfoList"] = J.Arr();
				r["releasedRewardList"] = J.Arr();
				resultMap[boxID.ToString()] = r;
			}
			c.Set("resultMap", resultMap);
			c.Set("petMileages", p.Map("petMileages"));
		}

		/// <summary>One egg turned into the egg Pet_EggUpgrade[boxID].BoxID[1] for one egg potion.</summary>
		void PetEggGradeUp(Call c)
		{
			Player p = c.Player;
			int boxID = c.Int("boxID");
			int upgraded = UpgradedEgg(boxID);
			Spend(p, (int)ASSET.PET_EGG_POTION, 1);
			int left = TakeBoxes(p, boxID, 1);
			AddBoxes(p, upgraded, 1);
			JsonData rewards = J.Arr();
			rewards.Add(Reward((int)REWARD_TYPE.ARMS_BOX, 1, upgraded));
			c.Set("count", left);
			c.Set("petEggPotion", p.AssetAck((int)ASSET.PET_EGG_POTION, -1));
			c.Set("rewardList", rewards);
		}

		/// <summary>Every listed egg upgraded, one egg potion each.</summary>
		void PetEggGradeUpAll(Call c)
		{
			Player p = c.Player;
			JsonData list = J.Has(c.Request, "eggUpgradeInfoList") ? c.Request["eggUpgradeInfoList"] : J.Arr();
			JsonData rewards = J.Arr();
			JsonData result = J.Obj();
			int used = 0;
			for (int i = 0; i < list.Count; i++)
			{
				int boxID = J.Int(list[i], "eggArmBoxID");
				int count = J.Int(list[i], "count");
				int upgraded = UpgradedEgg(boxID);
				Spend(p, (int)ASSET.PET_EGG_POTION, count);
				TakeBoxes(p, boxID, count);
				AddBoxes(p, upgraded, count);
				rewards.Add(Reward((int)REWARD_TYPE.ARMS_BOX, count, upgraded));
				result["eggArmBoxID"] = upgraded;
				result["count"] = Boxes(p, upgraded);
				used += count;
			}
			c.Set("petEggPotion", p.AssetAck((int)ASSET.PET_EGG_POTION, -used));
			c.Set("rewardList", rewards);
			c.Set("resultEggArmBoxInfoList", result);
		}

		/// <summary>
		/// A pet of the planet's PetPoint_PlanetInfo.GainPet list for the planet's mileage: CONST
		/// PetPointCost points taken from petMileages[planet].mileage.
		/// </summary>
		void PetMileageExchangePet(Call c)
		{
			Player p = c.Player;
			int planet = c.Int("gainPlanetIndex");
			int petIdx = c.Int("gainPetIndex");
			JsonData info = tables.Row("PetPoint_PlanetInfo", "Index", planet);
			if (info == null || !ListHas(info["GainPet"], petIdx))
				throw new ApiError("__invalid_param");
			JsonData mileage = J.Child(p.Map("petMileages"), planet.ToString());
			int need = TableConst("PetPointCost");
			if (J.Int(mileage, "mileage") < need)
				throw new ApiError("__not_enough_asset");
			mileage["planetIndex"] = planet;
			mileage["mileage"] = J.Int(mileage, "mileage") - need;
			JsonData pet = NewPet(p, 0);
			c.Set("petMileages", p.Map("petMileages"));
			c.Set("releasedRewardList", J.Arr());
			if (pet == null)
			{
				c.Set("hatchingResult", (int)App.Net.PetMileageExchangePet.Ack.EggHatchingResult.PET_SLOT_FULL);
				return;
			}
			// The pet goes to its own hero (Pets.CharacterType[0]) when the account has it.
			JsonData petRow = tables.Row("Pets", "ID", petIdx);
			int dealer = petRow == null ? 0 : Column(petRow, "CharacterType", 0);
			if (p.Map("characters").ContainsKey(dealer.ToString()) || p.Map("helpers").ContainsKey(dealer.ToString()))
				pet["preferredDealer"] = dealer;
			pet["idx"] = petIdx;
			pet["birthPlanetIndex"] = planet;
			p.Map("pets")[J.Str(pet["petId"])] = pet;
			c.Set("hatchingResult", (int)App.Net.PetMileageExchangePet.Ack.EggHatchingResult.SUCCESS);
			c.Set("gainPet", pet);
		}

		/// <summary>A CONST value by name; 0 when the table has no such row.</summary>
		int TableConst(string name)
		{
			return (int)TableConstF(name);
		}

		double TableConstF(string name)
		{
			JsonData rows = tables.Rows("CONST");
			for (int i = 0; i < rows.Count; i++)
			{
				if (J.Str(rows[i]["Const"]) == name)
					return rows[i]["Value"].IsDouble ? (double)rows[i]["Value"] : J.Long(rows[i], "Value");
			}
			return 0;
		}

		/// <summary>The pet's passiveList (an array; made empty when absent).</summary>
		static JsonData Passives(JsonData pet)
		{
			if (!J.Has(pet, "passiveList") || !pet["passiveList"].IsArray)
				pet["passiveList"] = J.Arr();
			return pet["passiveList"];
		}

		static JsonData Pet(Player p, long petId)
		{
			JsonData pets = p.Map("pets");
			if (!pets.ContainsKey(petId.ToString()))
				throw new ApiError("__not_find_pet");
			return pets[petId.ToString()];
		}

		/// <summary>
		/// A new pet (grade 1, level 1) of the first Pets row on the first hero, then helper, with a
		/// free slot; null when every slot is taken.
		/// </summary>
		JsonData NewPet(Player p, int boxID)
		{
			int slots = TableConst("DefaultPetSlotCount");
			int dealer = 0;
			foreach (string map in new string[] { "characters", "helpers" })
			{
				foreach (string key in p.Map(map).Keys)
				{
					int count = 0;
					foreach (JsonData pet in Values(p.Map("pets")))
					{
						if (J.Int(pet, "preferredDealer").ToString() == key)
							count++;
					}
					if (dealer == 0 && count < slots + J.Int(p.Map(map)[key], "petSlotUnlockCount"))
						dealer = int.Parse(key);
				}
			}
			JsonData rows = tables.Rows("Pets");
			JsonData row = rows.Count > 0 ? rows[0] : null;
			if (dealer == 0 || row == null)
				return null;
			JsonData acc = p.Account;
			long petId = J.Long(acc, "nextPetId") + 1;
			acc["nextPetId"] = petId;
			JsonData n = J.Obj();
			n["idx"] = J.Int(row, "ID");
			n["grade"] = 1;
			n["level"] = 1;
			n["costume"] = 0;
			n["active"] = J.Obj();
			n["petId"] = petId;
			n["passiveList"] = J.Arr();
			n["preferredDealer"] = dealer;
			n["equip"] = false;
			n["leader"] = false;
			n["birthPlanetIndex"] = 0;
			n["birthEggIndex"] = boxID;
			n["isLock"] = false;
			return n;
		}

		int UpgradedEgg(int boxID)
		{
			JsonData row = tables.Row("Pet_EggUpgrade", "Idx", boxID);
			int upgraded = row == null ? 0 : Column(row, "BoxID", 1);
			if (upgraded <= 0)
				throw new ApiError("__invalid_param");
			return upgraded;
		}

		static int Boxes(Player p, int boxID)
		{
			JsonData inv = p.Map("boxInven");
			return inv.ContainsKey(boxID.ToString()) ? J.Int(inv[boxID.ToString()]) : 0;
		}

		static void AddBoxes(Player p, int boxID, int count)
		{
			p.Map("boxInven")[boxID.ToString()] = Boxes(p, boxID) + count;
		}

		/// <summary>Takes count boxes (__not_enough_box when fewer are held) and gives the count left.</summary>
		static int TakeBoxes(Player p, int boxID, int count)
		{
			int held = Boxes(p, boxID);
			if (count <= 0 || held < count)
				throw new ApiError("__not_enough_box");
			AddBoxes(p, boxID, -count);
			return held - count;
		}

		/// <summary>App.Net.RewardItem {type, count, value}.</summary>
		static JsonData Reward(int type, int count, int value)
		{
			JsonData r = J.Obj();
			r["type"] = type;
			r["count"] = count;
			r["value"] = value;
			return r;
		}

		static int Column(JsonData row, string field, int i)
		{
			if (!J.Has(row, field) || i < 0 || row[field].Count <= i)
				return 0;
			return J.Int(row[field][i]);
		}

		static bool ListHas(JsonData list, int value)
		{
			for (int i = 0; list != null && i < list.Count; i++)
			{
				if (J.Int(list[i]) == value)
					return true;
			}
			return false;
		}

		static List<JsonData> Values(JsonData map)
		{
			List<JsonData> list = new List<JsonData>();
			foreach (string key in map.Keys)
				list.Add(map[key]);
			return list;
		}
	}
}
