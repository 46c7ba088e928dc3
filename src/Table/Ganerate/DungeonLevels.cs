/*
 * Scans the list in order and returns the first level whose route and stage both match, so later
 * duplicates are never returned.
 */
using System.Collections.Generic;
using UnityEngine;
using TBL.Data;

namespace Table.Ganerate
{
	public class DungeonLevels : List<CDungeonLevelData>
	{
        public CDungeonLevelData Find(int route, int stage)
		{
			for (int i = 0; i < base.Count; i++)
			{
				CDungeonLevelData item = base[i];
				if ((item.Route == route) && (item.Stage == stage))
				{
					return item;
				}
			}
			// With no match, this returns the type's default value.
			return default(CDungeonLevelData);
		}
	}
}
