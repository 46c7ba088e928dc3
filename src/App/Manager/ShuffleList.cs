using System.Collections.Generic;

namespace App.Manager
{
	/// <summary>
	/// A list that can put its items in a random order.
	/// </summary>
	public class ShuffleList<T> : List<T>
	{
		/// <summary>
		/// Fisher-Yates: every order is equally likely.
		/// </summary>
		public void Shuffle()
		{
			for (int i = Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T tmp = this[i];
				this[i] = this[j];
				this[j] = tmp;
			}
		}
	}
}
