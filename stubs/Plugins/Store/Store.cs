// Stand-in for the app store's billing service (in-app purchases), Stores: Store.Purchase always
// answers unpaid. Only a test's own call to SetPaid makes the next purchase of a product paid.
using System.Collections.Generic;
using UnityEngine;

namespace Stores
{
	public delegate void OnPurchase(bool paid, string receipt);

	public static class Store
	{
		private static readonly Dictionary<string, string> paid = new Dictionary<string, string>();

		public static void SetPaid(string productId, string receipt)
		{
			paid[productId] = receipt;
		}

		public static void Purchase(string productId, OnPurchase done)
		{
			string receipt;
			if (paid.TryGetValue(productId, out receipt))
			{
				paid.Remove(productId);
				done(true, receipt);
				return;
			}
			Debug.Log("[Store] " + productId + ": not paid");
			done(false, null);
		}
	}
}
