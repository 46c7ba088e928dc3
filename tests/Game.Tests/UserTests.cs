using System.Collections.Generic;
using App.Enum;
using Core.Utils;
using Xunit;
using BigInteger = Core.BigInt.BigInteger;

namespace Game.Tests
{
	[Collection("Game")]
	public class UserTests
	{
		// An AccountGet reply as the server sends it: every part of the account, assets keyed by the
		// ASSET number as text, tickets that take their limits from ContentPrice.
		internal const string AccountGetReply = @"{""result"":""success"",""season"":{""idx"":1,""state"":1},""account"":{
			""uid"":""7"",""reborn"":{""count"":2},""stage"":120,""nick"":""tester"",""nowMax"":120,""maxLv"":130,""partyLv"":3,""slots"":[],
			""characters"":{},""helper"":0,""helpers"":{},""weaponInven"":{},""mythWeaponPoint"":{},""boxInven"":{},""achieves"":{},
			""rage"":{""count"":0,""last"":0,""time"":0},""iapHistory"":{},""totalHp"":""0"",""option"":{""_l"":""EN""},""dungeons"":{},
			""dungeonTicket"":{""_c"":3},""goldDungeonTicket"":{""_c"":5},""pvpTicket"":{""_c"":5},""planetFuel"":{""_c"":5},
			""mineTicket"":{""_c"":5},""mineRevivalTicket"":{""_c"":5},""stageReward"":{},""decks"":{},
			""_assets"":{""1"":""123456789012345678901234567890"",""2"":""250""},
			""pvp"":{""league"":1},""shops"":{},""shopBoxMap"":{},""costumeMap"":{},""guild"":{""gid"":0,""mimic"":0},""platform"":{},
			""sleep"":{""state"":0},""raids"":{},""tutorial"":[],""pets"":{},""petMileages"":{},""planets"":[],""mine"":{},""mileages"":{},
			""adFreeBoxes"":{},""actionLimitCount"":{}}}";

		[Fact]
		public void InitFromAccountGetKeysAssetsByNumberAndReportsChanges()
		{
			// Tables load first because the ticket limits come from ContentPrice.
			Tables.LoadGame();
			App.Net.AccountGet.Ack ack = NJson.Decode<App.Net.AccountGet.Ack>(AccountGetReply);

			Global.Data.User.Init(ack.account);

			var user = Global.Data.User;
			Assert.True(user.IsLoaded);
			// The limit is 5 although the reply's "_c" is 3, so Max comes from the table, not from
			// the count.
			Assert.Equal(5, user.DungeonTicket.Max);
			// A 30-digit gold value survives decoding and ToNet exactly, well beyond a long.
			Assert.Equal("123456789012345678901234567890", user.Assets[ASSET.GOLD].Value.ToNet());
			Assert.Equal(new BigInteger(250), user.Assets[ASSET.DIAMOND].Value);
			// STONE is absent from "_assets" and reads as zero.
			Assert.Equal(BigInteger.Zero, user.Assets[ASSET.STONE].Value);

			var seen = new List<string>();
			user.AssetEvt += (type, value) => seen.Add(type + "=" + value.ToNet());
			user.Assets[ASSET.DIAMOND].Calculator("-50");
			user.Assets[ASSET.STONE].SetCost("7");
			// One event per change, in order: 250 - 50 = 200, then stone is set to 7.
			Assert.Equal(new[] { ASSET.DIAMOND + "=200", ASSET.STONE + "=7" }, seen);
			// Drops the handler so it does not fire in later tests on the shared user.
			user.ResetEvent();
		}
	}
}
