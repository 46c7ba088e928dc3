using App.Enum;

namespace Core.Utils
{
	/// <summary>
	/// Rewarded videos of the ironSource network, asked for by the name "iron".
	/// </summary>
	public class IronAds : AdsBase
	{
		public override string Name { get { return "iron"; } }

		/// <summary>
		/// With no video ready the result is FAILED at once. Otherwise the video plays and the
		/// result is SUCCESS when it was watched to the end, SKIPPED when it was closed before.
		/// </summary>
		public override void Show(OnAdvResult result, string placementId)
		{
			if (!IronSource.IsRewardedVideoAvailable())
			{
				AppLogger.Debug("IronAds.Show. no video ready. placement:{0}", placementId);
				result(ADS_RESULT.FAILED);
				return;
			}

			IronSource.ShowRewardedVideo(placementId, (bool rewarded) =>
			{
				result(rewarded ? ADS_RESULT.SUCCESS : ADS_RESULT.SKIPPED);
			});
		}
	}
}
