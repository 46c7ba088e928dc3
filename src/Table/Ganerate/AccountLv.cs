/*
 * Builds lookups from the table reader: account rows per level with gaps filled, arms-box rows by
 * box and level, stage rewards over stage ranges, adjust codes for the current market, and
 * alphabet events by index. The level getters and the ArmsBoxDesc indexer read live player state
 * on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Enum;

namespace Table.Ganerate
{
	public class AccountLvMap : Dictionary<int, TBL.Data.CAccountLv>
	{
		/// <summary>
		/// Highest AccountLevel among in-use rows; the getters clamp the party level to it.
		/// </summary>
		protected int maxLv;
		public AccountLvMap(TBL.Reader data)
		{
			int start = 1;
			var enumer = data.AccountLv.GetEnumerator();
			TBL.Data.CAccountLv templvItem = new TBL.Data.CAccountLv(), lvItem = default(TBL.Data.CAccountLv);
			while (enumer.MoveNext ()) {
				var item = enumer.Current;
				lvItem = item.Value;
				if ( lvItem.Use == 0 ) {
					continue;
				}
				// Levels skipped since the previous in-use row point at that row; e.g. rows at 1
				// and 5 map 2 to 4 to the level-1 row. Levels before the first in-use row get a
				// freshly constructed CAccountLv.
				for (int i = start; i < item.Value.AccountLevel; ++i) {
					base [i] = templvItem;
				}
				base [item.Value.AccountLevel] = item.Value;
				start = item.Value.AccountLevel + 1;
				templvItem = item.Value;
				if (this.maxLv < item.Value.AccountLevel) {
					this.maxLv = item.Value.AccountLevel;
				}
			}
			enumer.Dispose ();
		}

		public int ArmBoxLv
		{
			get {
				// A party level above the top is clamped to maxLv; a level that is not a key
				// yields 1 here and 0 in the getters below.
				var playerPartyLv = System.Math.Min (Global.Data.User.PartyLv, this.maxLv);
				if (!this.ContainsKey (playerPartyLv)) {
					return 1;
				} else {
					return this [playerPartyLv].ArmsboxLv;
				}
			}
		}

		public int PartyLv
		{
			get {
				return System.Math.Min (Global.Data.User.PartyLv, this.maxLv);
			}
		}

		public float SoulIncrease
		{
			get {
				var playerPartyLv = System.Math.Min (Global.Data.User.PartyLv, this.maxLv);
				if (!this.ContainsKey (playerPartyLv)) {
					return 0f;
				} else {
					return this [playerPartyLv].SoulIncrease;
				}
			}
		}

		public float BoxDesc
		{
			get {
				var playerPartyLv = System.Math.Min (Global.Data.User.PartyLv, this.maxLv);
				if (!this.ContainsKey (playerPartyLv)) {
					return 0f;
				} else {
					return this [playerPartyLv].ArmsboxDesc;
				}
			}
		}

		public int CharLvMax
		{
			get {
				var playerPartyLv = System.Math.Min (Global.Data.User.PartyLv, this.maxLv);
				if (!this.ContainsKey (playerPartyLv)) {
					return 0;
				} else {
					return this [playerPartyLv].CharLvMax;
				}
			}
		}
	}

	public class ArmsBoxDesc : Dictionary<int, Dictionary<int, TBL.Data.CArmsBoxDesc>>
	{
		public ArmsBoxDesc(TBL.Reader data)
		{
			foreach (var item in data.ArmsBoxDesc) {
				this [item.Value.BoxID] = item.Value;
			}
		}

		/// <summary>
		/// Hides the base indexer. Reading returns the row for the current ArmBoxLv, falling back
		/// to level 1 when the box lacks that level, or default for an unknown box. Writing ignores
		/// key and files value under its own BoxID and BoxLv, which is how the constructor fills
		/// the map.
		/// </summary>
		public new TBL.Data.CArmsBoxDesc this [int key] 
		{ 
			get {
				if (!this.ContainsKey (key)) {
					return default(TBL.Data.CArmsBoxDesc);
				}
				var level = Core.Utils.Singleton<Manager>.Inst.GenData.AccountLv.ArmBoxLv;
				var boxData = base [key];
				if (!boxData.ContainsKey (level)) {
					level = 1;
				}
				return boxData [level];
			}
			set {
				if (!this.ContainsKey (value.BoxID)) {
					base [value.BoxID] = new Dictionary<int, TBL.Data.CArmsBoxDesc> ();
				}
				var boxData = base [value.BoxID];
				boxData [value.BoxLv] = value;
			}
		}
	}

	public class StageRewardDesc : Dictionary<int, TBL.Data.CStageReward2>
	{
		public StageRewardDesc(TBL.Reader data)
		{
			var enumer = data.StageReward2.GetEnumerator ();

			while (enumer.MoveNext ()) {
				var item = enumer.Current.Value;

				var nStageMin = item.StageMin;
				var nStageMax = item.StageMax;
				// Every EverynStage-th stage from StageMin through StageMax maps to this row; e.g.
				// 10, 30 and step 10 give stages 10, 20 and 30. A stage claimed by an earlier row
				// keeps it.
				while (nStageMin <= nStageMax) {
					if (!this.ContainsKey (nStageMin)) {
						this.Add (nStageMin, item);
					}
					nStageMin += item.EverynStage;
				}
			}
		}
	}

	public class AdjustIapMap : Dictionary<string, string>
	{
		public AdjustIapMap(TBL.Reader data)
		{
			var enumer = data.Billing.GetEnumerator();
			while (enumer.MoveNext ())
			{
				var item = enumer.Current.Value;
				try {
					// Rows with Saleperiod 0 are skipped; markets other than the two cases store
					// nothing.
					if (item.Saleperiod == 0) {
						continue;
					}

					switch( (App.Enum.MARKET)App.Const.Market ){
					case App.Enum.MARKET.GOOGLE:
						base.Add(item.ProductCode, item.Googleadjust);
						break;
					case App.Enum.MARKET.APPLE:
						base.Add(item.ProductCode, item.Appleadjust);
						break;
					}
				}
				catch (Exception concreteEx) {
					// A failing row, such as Add meeting a repeated ProductCode, is logged with
					// its code and the loop goes on.
					Core.Utils.AppLogger.Warn("AdjustIapMap. ProductCode:{0}", item.ProductCode);
					Core.Utils.AppLogger.OnException(concreteEx, false);
				}
			}
			enumer.Dispose ();
		}
	}

	public class AlphabetEventMap : Dictionary<int, List<TBL.Data.CAlphabetEvent>>
	{
		public AlphabetEventMap(TBL.Reader data)
		{
			foreach (var item in data.AlphabetEvent) {
				if (!this.ContainsKey (item.Value.EventIndex)) {
					this.Add (item.Value.EventIndex, new List<TBL.Data.CAlphabetEvent> ());
				}
				this [item.Value.EventIndex].Add (item.Value);
			}
		}

		public List<TBL.Data.CAlphabetEvent> GetList(int eventIndex)
		{
			if (!this.ContainsKey (eventIndex)) {
				return null;
			} else {
				return this [eventIndex];
			}
		}

		public bool IsEventOngoing()
		{
			bool r = false;
			System.DateTime now = Global.Utils.ToLocalTime ();
			foreach (var item in this) {
				foreach (var target in item.Value) {
					// A row counts only with OnEvent 1, both date strings non-empty, and the local
					// time strictly between them as parsed by Convert.ToDateTime; the first match
					// ends both loops.
					if (target.OnEvent == 1) {
						if (target.EventStart != string.Empty && target.EventEnd != string.Empty 
							&& Convert.ToDateTime (target.EventStart) < now && now < Convert.ToDateTime (target.EventEnd)) {
							// on - event 
							r = true;
							break;
						}
					}
				}
				if (r) {
					break;
				}
			}
			return r;
		}
	}
}
