using RT = App.Enum.REWARD_TYPE;
using ASSET = App.Enum.ASSET;

namespace App.Game
{
    /// <summary>
    /// Puts what a box, shop, mail or event gave (the reply's RewardList, or a whole hatched pet)
    /// into the player's data: assets, tickets, weapons, boxes and eggs, heroes, costumes, pets.
    /// Reached as Global.Box.Arms.
    /// </summary>
    public class ArmBox
    {
        /// <summary>
        /// Null (a reply without rewards) changes nothing.
        /// </summary>
        public void ApplyRewardList(App.Net.RewardList rewardList)
        {
            if (rewardList == null)
            {
                return;
            }

            for (int i = 0; i < rewardList.Count; ++i)
            {
                ApplyReward(rewardList[i]);
            }
        }

        /// <summary>
        /// type is a REWARD_TYPE; value names the thing (weapon, box, hero, costume or asset idx) and
        /// count how many. _result, when the server sends it, is what the thing is on the server
        /// afterwards: an asset's total or a costume's expiry time.
        /// PET comes whole through ApplyReward(Pet); shop buffs, returning-user karma, challenge points
        /// and alphabets come with their own state in the reply, so nothing is done for them here.
        /// </summary>
        public void ApplyReward(App.Net.RewardItem reward)
        {
            App.Data.User user = Global.Data.User;

            switch ((RT)reward.type)
            {
                case RT.GOLD: ApplyAsset(ASSET.GOLD, reward); break;
                case RT.DIAMOND: ApplyAsset(ASSET.DIAMOND, reward); break;
                case RT.STONE: ApplyAsset(ASSET.STONE, reward); break;
                case RT.PVP_COIN: ApplyAsset(ASSET.PVP_COIN, reward); break;
                case RT.RAID_POINT: ApplyAsset(ASSET.RAID_POINT, reward); break;
                case RT.GOODNIGHT_TICKET: ApplyAsset(ASSET.GOODNIGHT_TICKET, reward); break;
                case RT.WEAPON_TRANS_TICKET: ApplyAsset(ASSET.WEAPON_TRANS_TICKET, reward); break;
                case RT.WEAPON_TRANS_CHANCE_TICKET: ApplyAsset(ASSET.WEAPON_TRANS_CHANCE_TICKET, reward); break;
                case RT.REBORN_TICKET: ApplyAsset(ASSET.REBORN_TICKET, reward); break;
                case RT.REBORN_KARMA_X10_BUFF_ITEM: ApplyAsset(ASSET.REBORN_KARMA_X10_BUFF_ITEM, reward); break;
                case RT.PET_FOOD_COMMON:
                case RT.PET_FOOD_1:
                case RT.PET_FOOD_2:
                case RT.PET_FOOD_3: ApplyAsset(ASSET.PET_FOOD, reward); break;
                case RT.PET_EGG_POTION: ApplyAsset(ASSET.PET_EGG_POTION, reward); break;
                case RT.CHANGE_DRUG: ApplyAsset(ASSET.CHANGE_DRUG, reward); break;
                case RT.MAGIC_STONE: ApplyAsset(ASSET.MAGIC_STONE, reward); break;
                case RT.HOLY_STONE: ApplyAsset(ASSET.HOLY_STONE, reward); break;
                case RT.DRAGON_FOOD: ApplyAsset(ASSET.DRAGON_FOOD, reward); break;
                case RT.TIME_STONE: ApplyAsset(ASSET.TIME_STONE, reward); break;
                case RT.GIFT_POINT: ApplyAsset(ASSET.GIFT_POINT, reward); break;
                case RT.ASSET: ApplyAsset((ASSET)reward.value, reward); break;

                // Refilling tickets keep their own counters; the asset event makes the panels redraw.
                case RT.DUNGEON_TICKET: ApplyTicket(user.DungeonTicket, ASSET.DUNGEON_KEY, reward.count); break;
                case RT.DUNGEON_GOLD_KEY: ApplyTicket(user.GoldDungeonTicket, ASSET.DUNGEON_GOLD_KEY, reward.count); break;
                case RT.FUEL: ApplyTicket(user.PlanetFuel, ASSET.FUEL, reward.count); break;
                case RT.MINE_TICKET: ApplyTicket(user.MineTicket, ASSET.MINE_TICKET, reward.count); break;
                case RT.MINE_REVIVAL: ApplyTicket(user.MineRevivalTicket, ASSET.MINE_REVIVAL, reward.count); break;
                case RT.PVP_TICKET: user.PvPTicket.AddTicket(reward.count); break;

                case RT.ARMS:
                case RT.WEAPON: user.AddWeaponInven(reward.value, reward.count); break;

                // Weapon boxes, pet bags and eggs all wait in the box inventory until opened.
                case RT.ARMS_BOX:
                case RT.EGG_BOX:
                case RT.BAG_PET:
                case RT.PET_EGG:
                case RT.PET_EGG_SILVER:
                case RT.PET_EGG_GOLD: user.AddBoxInven(reward.value, reward.count); break;

                case RT.CHARACTER: user.AddPC(reward.value); break;

                case RT.COSTUME:
                    {
                        App.Net.Costume costume = new App.Net.Costume();
                        costume.idx = reward.value;
                        costume.buyDate = Global.Utils.Secs();
                        costume.ttl = string.IsNullOrEmpty(reward._result) ? long.MaxValue : System.Convert.ToInt64(reward._result);
                        user.CostumeMap.Set(costume);
                        user.ModifyStats();
                    }
                    break;
            }
        }

        /// <summary>
        /// A pet hatched, bought with mileage or otherwise gained joins the pet inventory.
        /// </summary>
        public void ApplyReward(App.Net.Pet pet)
        {
            Global.Data.User.AddPet(pet);
        }

        /// <summary>
        /// Takes the server's total when the reward carries it, else adds the count.
        /// </summary>
        private void ApplyAsset(ASSET type, App.Net.RewardItem reward)
        {
            if (!Global.Data.User.Assets.ContainsKey(type))
            {
                return;
            }

            App.Data.Asset asset = Global.Data.User.Assets[type];
            if (string.IsNullOrEmpty(reward._result))
            {
                asset.Calculator(new Core.BigInt.BigInteger(reward.count));
            }
            else
            {
                asset.SetCost(reward._result);
            }
        }

        private void ApplyTicket(App.Net.TicketBase ticket, ASSET type, int count)
        {
            ticket.AddTicket(count);
            Global.Data.User.OnAsset(type, new Core.BigInt.BigInteger(ticket.Count));
        }
    }
}
