using UnityEngine;

namespace Core.Utils
{
	/// <summary>
	/// One ad network. Platform.Ads keeps a list of them and shows through the one whose Name the
	/// caller asks for.
	/// </summary>
	public abstract class AdsBase : MonoBehaviour
	{
		public abstract string Name { get; }

		/// <summary>
		/// Shows an ad of the placement and reports the outcome to result exactly once.
		/// </summary>
		public abstract void Show(OnAdvResult result, string placementId);
	}
}
