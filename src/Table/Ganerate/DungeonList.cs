/*
 * A plain list of dungeon data, adding nothing to what List provides.
 */
using System.Collections.Generic;
using UnityEngine;
using TBL.Data;

namespace Table.Ganerate
{
	public class DungeonList : List<CDungeonData>
	{

	}
}
