/*
 * Fills one row per weapon grade, 1 to 7, in a scroll grid with transcendence effect totals, then
 * repositions the grid. Rows for grades missing from the ArmsTranscendence table are hidden.
 */
using System;
using UnityEngine;
using App.Net;
using TBL;
using TBL.Data;


namespace WeaponTrans
{
	public class WeaponTransEffect
	{
		GameObject Parent;
		
		public void Init(GameObject go)
		{
			// Parent is kept from the first call only, while the rows are refilled from go on
			// every call.
			if (Parent == null)
			{
				Parent = go;
			}

			SetTransEffectItem(go.transform.Find("Scroll View/Grid/1GradeGrp").gameObject, 1);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/2GradeGrp").gameObject, 2);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/3GradeGrp").gameObject, 3);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/4GradeGrp").gameObject, 4);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/5GradeGrp").gameObject, 5);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/6GradeGrp").gameObject, 6);
			SetTransEffectItem(go.transform.Find("Scroll View/Grid/7GradeGrp").gameObject, 7);

			go.transform.Find("Scroll View/Grid").GetComponent<UIGrid>().Reposition();
		}

		private void SetTransEffectItem(GameObject go, int grade)
		{
			go.SetActive(true);
			// The row is activated before the check and hidden when the grade has no transcendence
			// data.
			if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence.ContainsKey(grade) == false)
			{
				go.SetActive(false);
				return;
			}
			go.SetActive(true);

			UILabel LbGradeName = go.transform.Find("GradeGrp/LbGradeName").GetComponent<UILabel>();
			UILabel LbTransNum = go.transform.Find("GradeGrp/LbTransNum").GetComponent<UILabel>();
			UILabel LbTransEffectDesc = go.transform.Find("GradeGrp/LbTransEffectDesc").GetComponent<UILabel>();

			string formatKey = Global.Manager.UI.Data.GradeInfo[grade].text + "_02";
			LbGradeName.text = Global.Manager.UI.Util.UIText(formatKey);

			// Counts owned weapons whose table grade equals this row's grade.
			int invenLowCount = 0;
			foreach (var data in Global.Data.User.WeaponInven)
			{
				App.Net.WeaponItem item = data.Value;
				if (Core.Utils.Singleton<Table.Manager>.Inst.Reader.Arms[item.Idx].Grade == grade)
				{
					invenLowCount++;
				}
			}

			string setString = string.Empty;
			int transTotalCount = 0;

			int t_count = Global.Manager.UI.Data.GetTransNum();
			for (int i = 0; i < t_count; i++)
			{
				// Steps are 1-based in GetCount and in the text, but 0-based in the table
				// accessors.
				int transCount = Global.Manager.UI.Data.Weapon.transCount.GetCount(grade, i + 1);

				transTotalCount += transCount;
				if (transCount > 0)
				{
					string strTransFormat = Global.Manager.UI.Util.UIText("UI_TRANS_21");
					CArmsTranscendence armsTrans = Core.Utils.Singleton<Table.Manager>.Inst.Reader.ArmsTranscendence[grade];
					App.Enum.STAT_TARGET target = (App.Enum.STAT_TARGET)armsTrans.Target(i);
					App.Enum.STATS stat = (App.Enum.STATS)armsTrans.Type(i);
					string statName = Global.Manager.UI.Data.StatsName[target][stat];
					statName = Global.Manager.UI.Util.UIText(statName);

					// The bonus scales with the count, e.g. parameter 1.5 at 4 transcendences
					// gives 6.
					float param = (armsTrans.Parameter(i) * transCount);

					string paramText = Global.Manager.UI.Data.GetStatsString(target, stat
						, App.UI.Data.STATS_UNIT_TYPE.WEAPON
						, (Core.BigInt.BigInteger)param
						, false);

					strTransFormat = string.Format(strTransFormat, i + 1, transCount, invenLowCount);

					// The newline is left off only after the final step index. If that step has no
					// count, the previous line keeps its newline.
					if (t_count == (i + 1))
						setString += (strTransFormat + " : " + statName + "  " + paramText);
					else
						setString += (strTransFormat + " : " + statName + "  " + paramText + "\n");
				}
			}

			LbTransNum.text = " : " + transTotalCount.ToString();
			LbTransEffectDesc.text = setString;
		}

	}
}
