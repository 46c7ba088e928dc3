using UnityEngine;

namespace App.Unit
{
	/// <summary>
	/// How a unit's art turns to face its target (set on the unit prefab): by a 180 degree turn on Y,
	/// by mirroring the X scale, or both. Keeps the side it was last turned to.
	/// </summary>
	public class ObjectOption : MonoBehaviour
	{
		public bool RotationY;
		public bool ScaleX;

		protected bool reverse;

		public bool GetReverse()
		{
			return reverse;
		}

		public void SetReverse(bool reverse)
		{
			this.reverse = reverse;
		}
	}
}
