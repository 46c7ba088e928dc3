/*
 * Packs in-use account-level rows into numbered groups of at most 16 and reports which group a
 * player level has reached; Items builds the groups once, and GetIconGrpNum only reads them.
 */
using System.Collections.Generic;

namespace Table.Ganerate
{
	public class AccountIconMap
	{
		public Items items;

		public AccountIconMap(TBL.Reader data)
		{
			items = new Items( data );
		}

		/// <summary>
		/// 사용중인 아이콘 그룹을 리턴함.
		/// </summary>
		public int GetIconGrpNum( int nowLvl )
		{
			Dictionary<int, System.Collections.Generic.List<TBL.Data.CAccountLv>>.Enumerator enumer = items.GetEnumerator();

			int resultNum = 1;
			while(enumer.MoveNext())
			{
				System.Collections.Generic.List<TBL.Data.CAccountLv> iconGrp = enumer.Current.Value;
				int groupNum = enumer.Current.Key;

				foreach(TBL.Data.CAccountLv iconItem in iconGrp)
				{
					// The scan of a group stops at its first row above nowLvl, yet every group is
					// visited, so the result is the key of the last visited group holding a
					// reached row, or 1 if none is reached.
					if( nowLvl >= iconItem.AccountLevel )
					{
						resultNum = groupNum;
					}
					else
					{
						break;
					}
				}
			}
			enumer.Dispose();

			return resultNum;
		}

		public class Items: Dictionary<int, System.Collections.Generic.List<TBL.Data.CAccountLv>>
		{
			public Items(TBL.Reader data)
			{
				Dictionary<int, TBL.Data.CAccountLv>.Enumerator enumer;
				enumer = data.AccountLv.GetEnumerator();

				int listIdx = 1;
				while(enumer.MoveNext())
				{
					TBL.Data.CAccountLv tbl = enumer.Current.Value;

					if ( tbl.Use == 0 ) {
						continue;
					}

					if (base.ContainsKey(listIdx) && base[listIdx].Count >= 16)
					{
						++listIdx;
					}

					if (!base.ContainsKey(listIdx))
					{
						base[listIdx] = new System.Collections.Generic.List<TBL.Data.CAccountLv>();
					}
					base[listIdx].Add(tbl);
				}
			}
		}
	}
}
