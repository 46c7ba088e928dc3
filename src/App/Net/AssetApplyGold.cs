/*
 * Collects gold-related actions in one shared Req, reached through Inst, and sends them with the
 * _asset_apply_gold call. Callers queue entries with Add on the shared instance. Clone builds a
 * fresh Req stamped with the current rebirth count, copies every queued action into it, and then
 * clears the shared list. Each queued action therefore goes out in exactly one cloned request. The
 * helper data and helperLv travel beside the action list.
 */
using System;
using System.Collections.Generic;
using static Global;
using UnityEngine;

namespace App.Net
{
	public class AssetApplyGold
	{
		//싱글톤
		public static Req Inst { get { return _inst ?? (_inst = new Req()); } }
		/// <summary>
		/// Inst creates this lazily on first access. Clone reads the field directly, so Inst must
		/// have been used before Clone is called.
		/// </summary>
		private static Req _inst = null;

		public class Req : ReqBase
		{
			public int reborn;
			public string golds;
			public Helper helper;
			protected int helperLv;

			public class Action
			{
				public int stage;
				public int type;
				public int idx;
				public int param;
				public string value;

				/// <summary>
				/// Action types: 1 gold of a killed NPC, 2 helper quest, 3 helper touches, 4 unit
				/// level-up (the Add callers). No caller queues INVEN_RECV.
				/// </summary>
				public enum Type
				{
					INVEN_RECV = 5,
				}
			}

			public class Helper
			{
				public string golds;
				public string quest;
				public float coolTime;
				public int progress;
			}

			public List<Action> actions = new List<Action>();

			public Req()
			{
				api = "_asset_apply_gold";
			}

			public void Add(int type, int idx, string value, int param = 0)
			{
				Action act = new Action();
				// Each action records the stage that is current when it is queued, not when the
				// batch is sent.
				act.stage = Global.Manager.Battle.Now.StageNo;
				act.type = type;
				act.idx = idx;
				act.param = param;
				act.value = value;
				actions.Add(act);
			}

			public Req Clone()
			{
				Req req = new Req();
				req.reborn = Global.Data.User.Reborn.count;
				
				req.actions.AddRange(_inst.actions);
				
				_inst.actions.Clear();

				return req;
			}

			public int HelperLv { get { return helperLv; }}
			
			public void SetHelperLv(int lv) { helperLv = lv; }

		}
		
		public class Ack : AckBase
		{
		}
	}
}
