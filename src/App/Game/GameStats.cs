/*
 * Works out an account's stat bonuses from weapons, skill passives, costumes, shop purchases,
 * reborn count and pets, and collects them in one Result. Calculate runs the steps in a fixed
 * order. weapons fills weaponMap and passive fills each unit's passive groups. account then folds
 * the non-UNIT parts of both into account-wide stats and adds costume, shop and reborn bonuses.
 * character and helper copy those account totals into every unit and add UNIT-targeted bonuses,
 * and pet applies pet passives last. The steps read table data through Table.Manager.Inst and some
 * global user data, and pet can change the leader flag on the account's pets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Game
{
	public class GameStats
	{
		/// <summary>
		/// Stats whose level scaling follows a power curve (level raised to a table exponent)
		/// rather than a linear per-level increase; both passive and GetWeaponValue test membership
		/// here.
		/// </summary>
		public static readonly List<App.Enum.STATS> ADH = new List<Enum.STATS>
		{
			Enum.STATS.ATK,
			Enum.STATS.DEF,
			Enum.STATS.HP,
			Enum.STATS.PVP_ATK,
			Enum.STATS.PVP_DEF,
			Enum.STATS.PVP_HP,
			Enum.STATS.RAID_ATK,
			Enum.STATS.RAID_DEF,
			Enum.STATS.RAID_HP
		};

		public GameStats()
		{
		}

		/// <summary>
		/// A deck id greater than zero that exists in account.decks limits equip effects and pets
		/// to that deck; otherwise each character's own weapon and pet are used. The pet step is
		/// skipped entirely when the account has no pets.
		/// </summary>
		public Result Calculate(App.Net.Account account, int deck)
		{
			var result = new Result();
			// The order matters: account reads weaponMap and the passive groups, character and
			// helper read the account totals, and pet adjusts the finished per-unit and account
			// stats.
			this.weapons(account, result , deck);
			this.passive(account, result);
			this.account(account, result);
			this.character(account, result);
			this.helper(account, result);
			if (account.pets.Count > 0)
			{
				this.pet(account, result, deck);
			}
			
			return result;
		}

		/// <summary>
		/// Each inventory weapon with level 1 or more and an Arms table row adds its table passives
		/// and reforge passives, filed under its arms Type. Equip effects (EquipPossess 1) only
		/// count for weapons in the equip set and are kept one by one. Possession effects are
		/// summed per target. Transcendence levels are counted per arms grade and applied at the
		/// end.
		/// </summary>
		protected void weapons(App.Net.Account account, Result stats, int deck)
		{
			// Arms grade, then transcendence level, then the number of weapons at that level.
			var dicTranscendLv = new Dictionary<int, Dictionary<int, int>>();
			
			var dicEquipEnableWeapon = new Dictionary<int, bool>();


			// In the fallback branch, several characters can hold the same weapon idx, so the
			// ContainsKey check there keeps Add from seeing a key twice.
			if (deck > 0 && account.decks.ContainsKey(deck))
			{
				var items = account.decks[deck].items;
				foreach (var kItem in items)
					dicEquipEnableWeapon.Add(kItem.Value, true);
			}
			else
			{
				foreach (var item in account.characters)
				{
					if (!dicEquipEnableWeapon.ContainsKey(item.Value.weapon))
						dicEquipEnableWeapon.Add(item.Value.weapon, true);
				}
			}
			
			
			foreach (var item in account.weaponInven)
			{
				var weapon = item.Value;

				if (weapon.Level < 1)
					continue;

				if (!Table.Manager.Inst.Reader.Arms.ContainsKey(weapon.Idx))
					continue;

				var cArms = Table.Manager.Inst.Reader.Arms[weapon.Idx];
				
				var passivelist = Table.Manager.Inst.GenData.ArmsPassive[weapon.Idx];

				
				for (int i = 0; i < passivelist.Count; i++)
				{
					var passive = passivelist[i];

					// Once a weapon is reforged, its base passives skip the OpenLevel gate and all
					// of them apply; the reforge passives below still require OpenLevel.
					var IsReforged = weapon.ReforgeCount >= 1;

					if (weapon.Level < passive.OpenLevel && !IsReforged)
						continue;

					if (passive.EquipPossess == 1 && !dicEquipEnableWeapon.ContainsKey(weapon.Idx))
						continue;

					App.Enum.STATS passiveType = (App.Enum.STATS) passive.Type;
					// The level-up curve row is picked by arms grade and then by reforge count.
					var arms_lv_up = Table.Manager.Inst.GenData.ArmsLvUp[cArms.Grade][weapon.ReforgeCount];
					var value = GetWeaponValue(weapon.Grade, weapon.Level, arms_lv_up, passive, weapon.ReforgeCount);

					// character() later looks this map up by a character's UnitType, so a weapon's
					// bonuses reach only units of the matching type.
					if (!stats.weaponMap.ContainsKey(cArms.Type))
						stats.weaponMap.Add(cArms.Type, new Result.Weapon());

					var r = stats.weaponMap[cArms.Type];
					if (passive.EquipPossess.Equals(1)) // 착용효과
					{
						r.equip.Add(new CStat(passiveType, passive.Target, value));
					}
					else
					{
						var targetType = (App.Enum.STAT_TARGET) passive.Target;
						if (!r.collection.ContainsKey(targetType))
							r.collection.Add(targetType, new App.Net.Stats());

						r.collection[targetType][passiveType] += value;
					}
				}

				var reforgePassives = weapon.GetReforgePassiveIndices();
				
				for (int i = 0; i < reforgePassives.Count; i++)
				{
					var passiveIndex = reforgePassives[i];
					var passive = Table.Manager.Inst.Reader.ArmsPassive[passiveIndex];

					if (weapon.Level < passive.OpenLevel)
						continue;

					if (passive.EquipPossess == 1 && !dicEquipEnableWeapon.ContainsKey(weapon.Idx))
						continue;

					App.Enum.STATS passiveType = (App.Enum.STATS)passive.Type;
					var arms_lv_up = Table.Manager.Inst.GenData.ArmsLvUp[cArms.Grade][weapon.ReforgeCount];
					var value = GetWeaponValue(weapon.Grade, weapon.Level, arms_lv_up, passive, weapon.ReforgeCount);

					if (!stats.weaponMap.ContainsKey(cArms.Type))
						stats.weaponMap.Add(cArms.Type, new Result.Weapon());

					var r = stats.weaponMap[cArms.Type];
					if (passive.EquipPossess.Equals(1)) // 착용효과
					{
						r.equip.Add(new CStat(passiveType, passive.Target, value));
					}
					else
					{
						var targetType = (App.Enum.STAT_TARGET)passive.Target;
						if (!r.collection.ContainsKey(targetType))
							r.collection.Add(targetType, new App.Net.Stats());

						r.collection[targetType][passiveType] += value;
					}
				}

				// The transcendence level is the weapon's Grade, except for reforged weapons,
				// where it comes from the UI data's GetTransNum; a level of zero adds nothing.
				var transcendLvToCalc = weapon.Grade;
				if (weapon.ReforgeCount > 0)
				{
					transcendLvToCalc = Global.Manager.UI.Data.GetTransNum();					
				}
					
				if (transcendLvToCalc > 0)
				{
					if (!dicTranscendLv.ContainsKey(cArms.Grade))
						dicTranscendLv.Add(cArms.Grade, new Dictionary<int, int>());

					var dTX = dicTranscendLv[cArms.Grade];

					if (!dTX.ContainsKey(transcendLvToCalc))
						dTX.Add(transcendLvToCalc, 0);

					dTX[transcendLvToCalc]++;
				}
				
			}

			// For each grade, a weapon at transcendence level L adds table rows 0 to L-1, and each
			// row is multiplied by the number of weapons at that level. For example, two weapons
			// at level 3 add Parameter(0), Parameter(1) and Parameter(2), each times 2. Results go
			// under the extra key 9999, which account() reads for non-UNIT targets.
			foreach (var item in dicTranscendLv)
			{
				var txTable = Table.Manager.Inst.Reader.ArmsTranscendence[item.Key];

				if (!stats.weaponMap.ContainsKey(9999))
					stats.weaponMap.Add(9999, new Result.Weapon());

				var r = stats.weaponMap[9999];

				foreach (var target in item.Value)
				{
					for (int i = 0; i < target.Key; i++)
					{
						App.Enum.STATS passiveType = (App.Enum.STATS) txTable.Type(i);
						App.Enum.STAT_TARGET target_ = (App.Enum.STAT_TARGET) txTable.Target(i);
						var temp = txTable.Parameter(i) * target.Value;
						
						if (!r.collection.ContainsKey(target_))
							r.collection.Add(target_, new App.Net.Stats());
						
						r.collection[target_][passiveType] += (float)temp;
					}
				}
			}
		}

		/// <summary>
		/// Builds one passive entry per character and then per helper, keyed by its idx.
		/// </summary>
		protected void passive(App.Net.Account account, Result stats)
		{
			foreach (var item in account.characters)
			{
				var character = item.Value;
				this.passive(character.idx, character.passive, stats);
			}

			foreach (var item in account.helpers)
			{
				var helper = item.Value;
				this.passive(helper.idx, helper.passive, stats);
			}
		}

		/// <summary>
		/// For ADH stats, with Parameter(0) = 10, ADH_par = 0.5 and level 4, the value is 10 *
		/// 4^0.5 = 20. For other stats, with Parameter(0) = 10, Parameter(1) = 2 and level 4, it is
		/// 10 + 2*3 = 16. At level 1 both give Parameter(0), and skills below level 1 are skipped.
		/// </summary>
		protected void passive(int idx, App.Net.SkillMap pMap, Result stats)
		{
			var resultItem = new Result.Character();
			foreach (var item in pMap)
			{
				var v = item.Value;
				if (v.level < 1)
					continue;

				var passive = Table.Manager.Inst.Reader.Passive[v.idx];
				App.Enum.STATS type = (App.Enum.STATS)passive.Type;

				float param = 0f;
				float tmpParam = 0f;

				if (ADH.IndexOf(type) >= 0)
				{
					param = Table.Manager.Inst.Reader.CONST["ADH_par"].Value;
					tmpParam = passive.Parameter(0) * ((v.level > 1) ? Mathf.Pow((float)v.level, param) : 1f);
				}
				else
				{
					tmpParam = passive.Parameter(0) + passive.Parameter(1) * (v.level - 1);
				}

				if (!resultItem.passive.ContainsKey((App.Enum.STAT_TARGET)passive.Target))
					resultItem.passive.Add((App.Enum.STAT_TARGET)passive.Target, new App.Net.Stats());
				var stat = resultItem.passive[(App.Enum.STAT_TARGET)passive.Target];
				stat[type] += tmpParam;
			}
			// The entry is added even when no skill contributed, so every character and helper idx
			// has a chars entry before character() runs.
			stats.chars.Add(idx, resultItem);
		}

		/// <summary>
		/// Account-wide totals: the level cap is assigned first, and everything after it is added
		/// with +=.
		/// </summary>
		protected void account(App.Net.Account account, Result stats)
		{
			stats.account[App.Enum.STATS.MAX_CHAR_LV] = Table.Manager.Inst.GenData.AccountLv.CharLvMax;

			// 무기
			foreach (var r in stats.weaponMap)
			{
				var weapon = r.Value;

				// pass 계산
				foreach (var item in weapon.collection)
				{
					// UNIT-targeted entries are left out here; character() adds them to the
					// matching units only.
					if (item.Key == App.Enum.STAT_TARGET.UNIT)
						continue;

					foreach (var p in item.Value)
						stats.account[p.Key] += p.Value;
				}

				// 착용
				for (int i = 0; i < weapon.equip.Count; i++)
				{
					var p = weapon.equip[i];
					if (p.Target == App.Enum.STAT_TARGET.UNIT)
						continue;

					stats.account[p.Type] += p.Value;
				}
			}

			// 패시브
			foreach (var item in stats.chars)
			{
				var passives = item.Value.passive;
				foreach (var item2 in passives)
				{
					if (item2.Key == App.Enum.STAT_TARGET.UNIT)
						continue;

					foreach (var item3 in item2.Value)
					{
						stats.account[item3.Key] += item3.Value;
					}
				}
			}

			// 코스튬 계산 (최종치에 적용)
			var ts = Global.Utils.Secs();
			// A costume counts only while its ttl is not earlier than the current seconds, and
			// only the first live costume per CostumeGID counts, so owning several costumes of one
			// group adds its abilities once. Target 1 abilities go to that costume's character
			// entry and the rest go to the account. Every ability is also recorded in
			// stats.costume by character and target.
			var duplCheck = new Dictionary<int, bool>();
			foreach (var item in account.costumeMap)
			{
				var costume = item.Value;
				if (costume.ttl < ts)
					continue;

				if (!Table.Manager.Inst.Reader.Costume.ContainsKey(costume.idx))
					continue;

				var cTable = Table.Manager.Inst.Reader.Costume[costume.idx];
				if (!Table.Manager.Inst.GenData.CostumeAblility.ContainsKey(cTable.CostumeGID))
					continue;

				if (duplCheck.ContainsKey(cTable.CostumeGID))
					continue;

				duplCheck[cTable.CostumeGID] = true;

				if (!Table.Manager.Inst.Reader.Costume.ContainsKey(costume.idx))
					continue;

				var abilityList = Table.Manager.Inst.GenData.CostumeAblility[cTable.CostumeGID];
				for (int j = 0; j < abilityList.Count; j++)
				{
					var ability = abilityList[j];
					if (ability.Target == 1)
					{
						if (!stats.chars.ContainsKey(cTable.Character))
							stats.chars.Add(cTable.Character, new Result.Character());

						var r = stats.chars[cTable.Character];
						var stat = r.stats;
						// These per-character costume stats sit in r.stats before character() adds
						// the account totals on top, so the two sum.
						stat[(App.Enum.STATS) ability.Type] += ability.Parameter;
					}
					else
					{
						var stat = stats.account;
						stat[(App.Enum.STATS) ability.Type] += ability.Parameter;
					}

					if (!stats.costume.ContainsKey(cTable.Character))
						stats.costume.Add(cTable.Character, new Result.TargetGroup());

					var g = stats.costume[cTable.Character];
					var target = (App.Enum.STAT_TARGET) ability.Target;
					if (!g.ContainsKey(target))
						g.Add(target, new App.Net.Stats());

					var s = g[target];
					s[(App.Enum.STATS) ability.Type] += ability.Parameter;
				}
			}

			// 상점 계산 (최종치에 적용)
			foreach (var item in account.shops)
			{
				var shop = item.Value;

				//상점 리스트와 다를경우
				if (!Table.Manager.Inst.Reader.Shop.ContainsKey(shop.Index))
					continue;

				var desc = Table.Manager.Inst.Reader.Shop[shop.Index];

				//일정시간동안만 적용
				if(desc.Lifetime > 0 && shop.TTL == 0)
					continue;

				// Timed items (Lifetime > 0) with TTL 0 are skipped. TIME_SCALE_UP keeps the
				// largest ShopPar instead of summing. DANCE_RATE_UP is set rather than summed:
				// with Rewardpar 5, 1 and 12 at level 10, 5 + 1*10 = 15 is capped to 12.
				// MOV_SPD_MOVE_UP goes into the account MOVSPD stat. RAGE_TIME_UP also adds a
				// scenario value that uses level - 1.
				var type = (App.Enum.SHOP_BUFF)desc.Type;
				switch(type)
				{
					case App.Enum.SHOP_BUFF.TIME_SCALE_UP:
						if (stats.shops[type] < desc.ShopPar)
							stats.shops[type] = desc.ShopPar;
						break;
					case App.Enum.SHOP_BUFF.DANCE_RATE_UP:
						stats.shops[App.Enum.SHOP_BUFF.DANCE_MAX_JEM] += GetShopBuffValue(shop.Level, desc);
						stats.shops[App.Enum.SHOP_BUFF.DANCE_RATE_UP] = desc.Rewardpar(0) + desc.Rewardpar(1) * shop.Level;

						if(stats.shops[App.Enum.SHOP_BUFF.DANCE_RATE_UP] > desc.Rewardpar(2))
						{
							stats.shops[App.Enum.SHOP_BUFF.DANCE_RATE_UP] = desc.Rewardpar(2);
						}
						break;
					case App.Enum.SHOP_BUFF.MOV_SPD_MOVE_UP:
						stats.account[App.Enum.STATS.MOVSPD] += (float)GetShopBuffValue(shop.Level, desc);
						break;
					case App.Enum.SHOP_BUFF.RAGE_TIME_UP:
						stats.shops[type] += GetShopBuffValue(shop.Level, desc);
						stats.shops[App.Enum.SHOP_BUFF.RAGE_TIME_UP_SCENARIO] += desc.Rewardpar(0) + desc.Rewardpar(1) * (shop.Level -1);
						break;
					default:
						stats.shops[type]+= GetShopBuffValue(shop.Level, desc);
						break;
				}
			}

			// 회생의식 수련 계산 (최종치에 적용)
			float rebornCnt = Global.Data.User.Reborn.count;
			// The reborn bonus is count times the reward constant, capped at the max constant; for
			// example, 5 reborns * 60 = 300 with a max of 240 gives 240. The count comes from
			// global user data, not from the account argument.
			float reborn_Parameter = rebornCnt * Table.Manager.Inst.Reader.CONST["REBORN_QUEST_COOLTIME_REWARD"].Value;
			float reborn_max = Table.Manager.Inst.Reader.CONST["REBORN_QUEST_COOLTIME_REWARD_MAX"].Value;
			reborn_Parameter = (reborn_Parameter < reborn_max) ? reborn_Parameter : reborn_max;

			stats.account[App.Enum.STATS.QUEST_TIME] += reborn_Parameter;

			// Updated only when REBIRTH_REWARD is already in the account stats; it adds the user's
			// KARMA_UP shop buff and the account-level SoulIncrease.
			if (stats.account.ContainsKey(App.Enum.STATS.REBIRTH_REWARD))
				stats.account[App.Enum.STATS.REBIRTH_REWARD] += (float)Global.Data.User.ShopBuff[App.Enum.SHOP_BUFF.KARMA_UP] + Table.Manager.Inst.GenData.AccountLv.SoulIncrease;
		}

		//레벨에 따른 계산
		public static double GetShopBuffValue(int iLv, TBL.Data.CShop desc)
		{
			// Starts from RewardInit and walks the RewardLevel thresholds in order. It stops at
			// the first threshold above iLv or equal to zero. Each band reached ends one below the
			// next threshold, or at 999 when it is the last band or the next threshold is zero,
			// and adds RewardInc(i) times a level span counted from its threshold. Any exception
			// returns 0.
			try
			{
				double rewardPar = desc.RewardInit;
				for (int i = 0; i < desc.RewardLevelLength; ++i)
				{
					int level = desc.RewardLevel(i);
					if (iLv < level || level == 0)
						break;

					int endlv = -1;
					if ((desc.RewardLevelLength <= (i + 1)) || desc.RewardLevel(i + 1) == 0)
						endlv = 999;
					else
						endlv = desc.RewardLevel(i + 1) - 1;

					int lv = !(endlv < iLv) ? endlv : iLv ;
					rewardPar += desc.RewardInc(i) * (lv - level + 1);

				}

				return rewardPar;
			}
			catch (Exception)
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Each character gets the account totals. It then gets the UNIT-targeted possession and
		/// equip bonuses of weapons whose arms Type equals its UnitType, and finally its own UNIT
		/// skill passives.
		/// </summary>
		protected void character(App.Net.Account account, Result stats)
		{
			foreach(var item in account.characters)
			{
				var id = Convert.ToInt32(item.Key);
				if(!stats.chars.ContainsKey(id))
					stats.chars.Add(id, new Result.Character());

				var r = stats.chars[id];
				foreach(var p in stats.account)
					r.stats[p.Key] += p.Value;

				if (Table.Manager.Inst.Reader.Character.ContainsKey(id))
				{
					var unitType = Table.Manager.Inst.Reader.Character[id].UnitType;
					// An empty entry is used if no weapon of this unit type produced a passive.
					Result.Weapon w;
					// A character whose unit type has no weapon entry gets an empty Weapon, so the
					// loops below add nothing.
					if (!stats.weaponMap.TryGetValue(unitType, out w))
						w = new Result.Weapon();

					var targetGroup = w.collection;
					if (targetGroup.ContainsKey(App.Enum.STAT_TARGET.UNIT))
					{
						foreach (var p in targetGroup[App.Enum.STAT_TARGET.UNIT])
							r.stats[p.Key] += p.Value;
					}

					for (int i = 0; i < w.equip.Count; i++)
					{
						var p = w.equip[i];
						if (p.Target != App.Enum.STAT_TARGET.UNIT)
							continue;

						// These two gauge stats are added to chars entry 1007 instead of the
						// current character. That entry is created if missing, so it exists even
						// when no such character is iterated.
						if (p.Type == Enum.STATS.SHEEP_KNIGHT_GAUGE_RATE || p.Type == Enum.STATS.SHEEP_KNIGHT_GAUGE_UP)
						{
							var heroId = 1007;
							if (!stats.chars.ContainsKey(heroId))
								stats.chars.Add(heroId, new Result.Character());

							var r2 = stats.chars[heroId];
							r2.stats[p.Type] += p.Value;
						}
						else
							r.stats[p.Type] += p.Value;
					}
				}

				if (r.passive.ContainsKey(App.Enum.STAT_TARGET.UNIT))
				{
					foreach (var p in r.passive[App.Enum.STAT_TARGET.UNIT])
						r.stats[p.Key] += p.Value;
				}
			}
		}

		/// <summary>
		/// Helpers get the account totals and their own UNIT skill passives, but no weapon bonuses.
		/// </summary>
		protected void helper(App.Net.Account account, Result stats)
		{
			foreach (var item in account.helpers)
			{
				var id = Convert.ToInt32(item.Key);
				if (!stats.chars.ContainsKey(id))
					stats.chars.Add(id, new Result.Character());

				var r = stats.chars[id];
				foreach (var p in stats.account)
					r.stats[p.Key] += p.Value;
				
				if (r.passive.ContainsKey(App.Enum.STAT_TARGET.UNIT))
				{
					foreach (var p in r.passive[App.Enum.STAT_TARGET.UNIT])
						r.stats[p.Key] += p.Value;
				}
			}
		}

		/// <summary>
		/// Registers pets as pet id mapped to a leader flag, either from the deck's saved pets or
		/// from the equipped pets of characters and the helper. It then sums their passives: UNIT
		/// targets per preferredDealer, other targets account-wide. Finally it merges both sums
		/// into every chars entry and the account through AccumPetStatValue. When no registered
		/// leader is found, it moves the leader flag on the account's pets to the first equipped
		/// pet.
		/// </summary>
		protected void pet(App.Net.Account account, Result stats, int deck)
		{
			var petStatMap = new Dictionary<int, Dictionary<App.Enum.STATS, float>>();
			var petAccStatMap = new Dictionary<App.Enum.STATS, float>();
			var dicRegisteredPet = new Dictionary<long, bool>();

			//파티 정보가 있으면 파티 설정에 등록된 펫만 적용
			if (deck > 0 && account.decks.ContainsKey(deck))
			{
				var it = account.decks[deck]._savedPets.GetEnumerator();
				var bLeader = false;
				while (it.MoveNext()) {
					var pair = it.Current;
					// A slot with a known pet id registers that pet directly, and only these slots
					// can mark the deck as having a leader. Other slots fall back to the pet
					// equipped by the helper (key 3001) or by the character whose idx matches the
					// slot key.
					if (pair.Value._nPetId != 0 && account.pets.ContainsKey(pair.Value._nPetId))
					{
						dicRegisteredPet.Add(pair.Value._nPetId, pair.Value._bLeader);
						
						if(!bLeader)
							bLeader = pair.Value._bLeader;
					}
					else
					{
						long nPetIndex = 0;
						//펭귄인지
						int i = Convert.ToInt32(it.Current.Key);
						if(i == 3001)
							nPetIndex =  account.helpers.Values.Where(item => item.idx.Equals(Convert.ToInt32(it.Current.Key))).FirstOrDefault().equipPetId;
						else
							nPetIndex =  account.characters.Values.Where(item => item.idx.Equals(Convert.ToInt32(it.Current.Key))).FirstOrDefault().equipPetId;

						bool r = pair.Value._bLeader;
						if (nPetIndex != 0)
							dicRegisteredPet.Add(nPetIndex, r);
					}
				}

				it.Dispose();

				//대표가 설정안된 파티라면...
				if(!bLeader)
				{
					//기존의 대표펫 설정은 삭제하고
					var leader = account.pets.Values.FirstOrDefault(p => p.leader == true);
					if(leader != null)
						leader.SetLeader(false);

					//아무펫이나 대표로 설정
					var changeLeader = account.pets.Values.Where(item => item.petId != 0 && item.equip == true).FirstOrDefault();
					if (changeLeader != null)
						changeLeader.SetLeader(true);
					Core.Utils.AppLogger.Debug("No LeaderPet", account.uid, account.nick);
				}

			}
			else //아니면 출전 캐릭터의 펫만 적용
			{
				// Without a deck, each character's equipped pet is registered, and its leader flag
				// comes from PetUtil.isLeader.
				var chIt = account.characters.GetEnumerator();
				int penguine = account.helper;
				var bLeader = false;

				while (chIt.MoveNext()) {
					var c = chIt.Current.Value;
					if (c.equipPetId != 0) {
						dicRegisteredPet.Add(c.equipPetId, PetUtil.isLeader(c.equipPetId));
						if(PetUtil.isLeader(c.equipPetId))
							bLeader = true;
					}
				}

				if (Global.Data.User.Helper != null) {
                    try
                    {
						// The helper's pet is the equipped pet whose preferredDealer equals
						// account.helper. Any exception here, including when no such pet exists,
						// is swallowed and no helper pet is registered.
						dicRegisteredPet.Add(account.pets.Values.Where(item => item.preferredDealer == penguine && item.equip == true).First().petId
							, account.pets.Values.Where(item => item.preferredDealer == penguine && item.equip == true).First().leader);
					}
                    catch {}
                }

				try
				{
					if(account.pets.Values.Where(item => item.preferredDealer == penguine && item.equip == true).First().leader == true)
					{
						bLeader = true;
					}
				}
                catch { }

				
				try
				{
					// Same leader reassignment as the deck branch; an exception inside it is
					// swallowed.
					if (bLeader == false)
					{
						//기존의 대표펫 설정은 삭제하고
						var leader = account.pets.Values.FirstOrDefault(p => p.leader == true);
						if (leader != null)
							leader.SetLeader(false);

						//아무펫이나 대표로 설정
						var changeLeader = account.pets.Values.Where(item => item.petId != 0 && item.equip == true).FirstOrDefault();
						changeLeader.SetLeader(true);
						Core.Utils.AppLogger.Debug("No LeaderPet", account.uid, account.nick);
					}
				}
				catch {}
				
				chIt.Dispose();
			}
			var dicRegistedPetIt = dicRegisteredPet.GetEnumerator();
			while (dicRegistedPetIt.MoveNext()) {
				var pair = dicRegistedPetIt.Current;
				if (account.pets.ContainsKey(pair.Key))
				{
					var pet = account.pets[pair.Key];
					// Leader-only passives apply only when this pet's registry flag is true and
					// its petId equals the registry key.
					long prioLeader = 0;
					if (pair.Value)
						prioLeader = pair.Key;
					
					foreach (var p in pet.passiveList) {
						if (!Table.Manager.Inst.Reader.PetsPassive.ContainsKey(p.id))
							continue;

						var passive = Table.Manager.Inst.Reader.PetsPassive[p.id];
						//대표펫 전용 패시브이고 대표펫이 아니면
						if (passive.IsLeader > 0 && pet.petId != prioLeader)
							continue;

						var targetType = (App.Enum.STAT_TARGET)passive.Target; //패시브 유형
						var passiveType = (App.Enum.STATS)passive.Type; //패시브적용받는 스탯

						if (!petStatMap.ContainsKey(pet.preferredDealer)) {
							petStatMap.Add(pet.preferredDealer, new Dictionary<App.Enum.STATS, float>());
						}
						if (!petStatMap[pet.preferredDealer].ContainsKey(passiveType)) {
							petStatMap[pet.preferredDealer].Add(passiveType, 0);
						}

						// UNIT passives are kept per preferredDealer, so they reach only the chars
						// entry with that key. Other targets are summed for the account and,
						// below, for every unit as well.
						if (targetType == App.Enum.STAT_TARGET.UNIT) {
							petStatMap[pet.preferredDealer][passiveType] += p.value;
						}
						else {
							if (!petAccStatMap.ContainsKey(passiveType))
								petAccStatMap.Add(passiveType, 0);

							petAccStatMap[passiveType] += p.value; //패시브 합산 수치
						}

						//결과용맵
						if (!stats.pets.ContainsKey(pet.preferredDealer)) {
							stats.pets.Add(pet.preferredDealer, new Result.TargetGroup());
						}
						if (!stats.pets[pet.preferredDealer].ContainsKey(targetType)) {
							stats.pets[pet.preferredDealer].Add(targetType, new App.Net.Stats());
						}
						if (!stats.pets[pet.preferredDealer][targetType].ContainsKey(passiveType)) {
							stats.pets[pet.preferredDealer][targetType].Add(passiveType, 0);
						}

						stats.pets[pet.preferredDealer][targetType][passiveType] += p.value; //패시브 합산 수치

					}
				}
			}
			
			// For each unit, its dealer's UNIT sums and all account-target sums are combined
			// before being merged into its stats.
			foreach (var item in stats.chars) {
				var k = item.Key;
				var s = item.Value.stats;

				var monoStats = new Dictionary<App.Enum.STATS, float>();

				//데미지 스탯 합치기
				if (petStatMap.ContainsKey(k)) {
					foreach (var p in petStatMap[k]) {
						var type = p.Key;
						var pVal = p.Value;


						if (!monoStats.ContainsKey(type)) {
							monoStats.Add(type, 0);
						}

						monoStats[type] += pVal;
					}
				}

				//계정 스탯 합치기
				foreach (var p in petAccStatMap) {
					var type = p.Key;
					var pVal = p.Value;

					if (!monoStats.ContainsKey(type)) {
						monoStats.Add(type, 0);
					}

					monoStats[type] += pVal;
				}

				// s에 monoStats 패시브 저장
				foreach (var m in monoStats) {
					var type = m.Key;
					var val = m.Value;

					if (!s.ContainsKey(type)) {
						s.Add(type, 0);
					}

					// For example, ATK 1000 with 0.2 becomes 1000 * 1.2 = 1200, and CRIT 5 with
					// 0.2 becomes 5.2. A stat that is missing is first added as 0, so a
					// multiplicative stat stays 0.
					s[type] = AccumPetStatValue(type, s[type], val);
				}

			}


			//계정전용 패시브
			foreach (var p in petAccStatMap) {
				var type = p.Key;
				var val = p.Value;

				if (!stats.account.ContainsKey(type)) {
					stats.account.Add(type, 0);
				}

				// Account-target pet values are applied to the account as well as to each unit
				// above.
				stats.account[type] = AccumPetStatValue(type,stats.account[type],val);
			}
		}

		/// <summary>
		/// Percentage-style stats are scaled as value * (1 + statValue), and the listed flat stats
		/// are added. Any other stat is returned unchanged, so a pet passive of that type shows
		/// only in stats.pets.
		/// </summary>
		public static float AccumPetStatValue(App.Enum.STATS stat, float accumStatValue, float statValue) {

			//퍼센트 누적되는값은 기존값 * 새로운값 계산
			switch (stat) {
				case App.Enum.STATS.HP:
				case App.Enum.STATS.ATK:
				case App.Enum.STATS.DEF:
				case App.Enum.STATS.QUEST_REWARD:
				case App.Enum.STATS.QUEST_PRICE:
				case App.Enum.STATS.HERO_PRICE:
				case App.Enum.STATS.REBIRTH_REWARD:
					accumStatValue *= 1f + statValue;
					break;
				case App.Enum.STATS.CRIT:
				case App.Enum.STATS.CPOW:
				case App.Enum.STATS.HIT:
				case App.Enum.STATS.DOD:
				case App.Enum.STATS.QUEST_TIME:
				case App.Enum.STATS.LEVEL_UP:
				case App.Enum.STATS.LEVEL_DOWN:
				case App.Enum.STATS.MAX_CHAR_LV:
				case App.Enum.STATS.MOV_SPD_OFFLINE_UP:
				case App.Enum.STATS.EVD_CRIT:
				case App.Enum.STATS.CPOW_DEF:
				case App.Enum.STATS.BUSTER_PER:
				case App.Enum.STATS.BUSTER_SEC:
				case App.Enum.STATS.START_STAGE_MIN:
				case App.Enum.STATS.START_STAGE_MAX:
				case App.Enum.STATS.FOOD_COST_REDUCTION:
					accumStatValue += statValue;
					break;
			}

			return accumStatValue;
		}

		/// <summary>
		/// Goes through level caps from 0 and stops once the cap index exceeds iGrade. Each cap
		/// covers min(LvCap, iLevel) minus the previous cap. Non-ADH example: grade 1, level 25,
		/// caps 20 and 40 gives cap 0 covering 20 levels, BaseValue(0) + UpgradeValue(0)*19, then
		/// cap 1 covering 5 levels, BaseValue(1) + UpgradeValue(1)*5. The base value of a cap
		/// within the grade is added even when the level has not reached it.
		/// </summary>
		public static float GetWeaponValue(int iGrade, int iLevel, TBL.Data.CArmsLvUp pArmLvUp, TBL.Data.CArmsPassive pArmsPassive, int iReforgeCount = 0)
		{
			App.Enum.STATS pType = (App.Enum.STATS)pArmsPassive.Type;
			int iPrevCap = 0;
			float fValue = 0f;

			for (int cap = 0; cap <= pArmLvUp.LvCapLength; cap++)
			{
				if (iGrade < cap)
					break;

				int lvCap = pArmLvUp.LvCap(cap);
				int lvStack = (lvCap <= iLevel ? lvCap : iLevel) - iPrevCap;
				iPrevCap = lvCap;

				// ADH stats add a flat BaseValue for each cap above 0, plus BaseValue(0) times the
				// covered levels raised to that cap's ADHPar exponent.
				if (ADH.IndexOf(pType) >= 0)
				{
					float adhPar = pArmLvUp.ADHPar(cap);
					if (iReforgeCount == 0)
                    {
						if (cap > 0)
						{
							fValue += pArmsPassive.BaseValue(cap);
						}
						if (lvStack > 0)
						{
							fValue += pArmsPassive.BaseValue(0) * ((lvStack > 1) ? Mathf.Pow(lvStack, adhPar) : 1f);
						}
					}
					else
                    {
						// Reforged weapons use the value set matching the reforge count; counts
						// above 3 use the first reforged set.
						if (cap > 0)
						{
							switch (iReforgeCount)
							{
								case 1:
									fValue += pArmsPassive.BaseValue1Reforged(cap);
									break;
								case 2:
									fValue += pArmsPassive.BaseValue2Reforged(cap);
									break;
								case 3:
									fValue += pArmsPassive.BaseValue3Reforged(cap);
									break;
								default:
									fValue += pArmsPassive.BaseValue1Reforged(cap);
									break;
							}
						}
						if (lvStack > 0)
						{
							switch (iReforgeCount)
							{
								case 1:
									fValue += pArmsPassive.BaseValue1Reforged(0) * ((lvStack > 1) ? Mathf.Pow(lvStack, adhPar) : 1f);
									break;
								case 2:
									fValue += pArmsPassive.BaseValue2Reforged(0) * ((lvStack > 1) ? Mathf.Pow(lvStack, adhPar) : 1f);
									break;
								case 3:
									fValue += pArmsPassive.BaseValue3Reforged(0) * ((lvStack > 1) ? Mathf.Pow(lvStack, adhPar) : 1f);
									break;
								default:
									fValue += pArmsPassive.BaseValue1Reforged(0) * ((lvStack > 1) ? Mathf.Pow(lvStack, adhPar) : 1f);
									break;
							}

						}
					}
				}
				else
                {
					if (iReforgeCount == 0)
					{
						fValue += pArmsPassive.BaseValue(cap);
						if (lvStack <= 0)
							continue;
						// Cap 0 counts its first level as the base, so one fewer upgrade step is
						// added there.
						int val = cap > 0 ? 0 : 1;
						fValue += pArmsPassive.UpgradeValue(cap) * (lvStack - val);
					}
					else
                    {
						switch (iReforgeCount)
						{
							case 1:
								fValue += pArmsPassive.BaseValue1Reforged(cap);
								break;
							case 2:
								fValue += pArmsPassive.BaseValue2Reforged(cap);
								break;
							case 3:
								fValue += pArmsPassive.BaseValue3Reforged(cap);
								break;
							default:
								fValue += pArmsPassive.BaseValue1Reforged(cap);
								break;
						}

						if (lvStack <= 0)
							continue;
						int val = cap > 0 ? 0 : 1;

						switch (iReforgeCount)
						{
							case 1:
								fValue += pArmsPassive.UpgradeValue1Reforged(cap) * (lvStack - val);
								break;
							case 2:
								fValue += pArmsPassive.UpgradeValue2Reforged(cap) * (lvStack - val);
								break;
							case 3:
								fValue += pArmsPassive.UpgradeValue3Reforged(cap) * (lvStack - val);
								break;
							default:
								fValue += pArmsPassive.UpgradeValue1Reforged(cap) * (lvStack - val);
								break;
						}
					}
				}
			}

			// Reforged weapons also get a flat bonus for their reforge count on top of the cap
			// sum.
			if(iReforgeCount >= 1)
            {
				fValue += pArmsPassive.DefaultValueByReforge(iReforgeCount);
			}

			return fValue;
		}

		/// <summary>
		/// weapon is filled directly by the weapons step through weaponMap. Its arms Type keys are
		/// joined by 9999 for transcendence.
		/// </summary>
		public class Result
		{
			public App.Net.Stats account = new App.Net.Stats();
			public Dictionary<int, Character> chars = new Dictionary<int, Character>();
			public App.Net.ShopBuff	shops = new App.Net.ShopBuff();
			public Dictionary<int, TargetGroup> costume = new Dictionary<int, TargetGroup>();
			protected Dictionary<int, Weapon> weapon = new Dictionary<int, Weapon>();
			public Dictionary<int, TargetGroup> pets = new Dictionary<int, TargetGroup>();

			public Dictionary<int, Weapon> weaponMap
			{
				get { return this.weapon; }
			}

			/// <summary>
			/// equip keeps each equip effect with its own target so the UNIT ones can be routed per
			/// unit; collection sums possession effects per target.
			/// </summary>
			public class Weapon
			{
				public List<CStat> equip = new List<CStat>();
				public TargetGroup collection = new TargetGroup();
			}

			/// <summary>
			/// stats holds a unit's final values; passive holds its skill passive sums per target
			/// before they are merged.
			/// </summary>
			public class Character
			{
				public App.Net.Stats stats = new App.Net.Stats();
				public TargetGroup passive = new TargetGroup();
			}

			public class TargetGroup : Dictionary<App.Enum.STAT_TARGET, App.Net.Stats>
			{ }

		}

		/// <summary>
		/// One equip effect; the int target from the table is cast to STAT_TARGET in the
		/// constructor.
		/// </summary>
		public class CStat
		{
			public App.Enum.STATS Type;
			public App.Enum.STAT_TARGET Target;
			public float Value;

			public CStat(App.Enum.STATS type, int target, float value)
			{
				this.Type = type;
				this.Target = (App.Enum.STAT_TARGET)target;
				this.Value = value;
			}
		}
	}
}
