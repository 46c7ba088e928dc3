using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// The floating numbers a unit shows at the moment, oldest first.
	/// </summary>
	public class FloatingValueList : List<GameObject>
	{
		/// <summary>
		/// Sends every number back to the resource pool and empties the list.
		/// </summary>
		public void ClearAll()
		{
			foreach (GameObject go in this)
			{
				if (go != null)
					Global.Manager.Resource.Release(go);
			}
			Clear();
		}
	}
}
