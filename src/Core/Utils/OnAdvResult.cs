namespace Core.Utils
{
	/// <summary>
	/// The outcome of one ad show: SUCCESS when the video was watched to the end, SKIPPED when it
	/// was closed before, FAILED when no ad could be shown.
	/// </summary>
	public delegate void OnAdvResult(App.Enum.ADS_RESULT result);
}
