/*
 * Three notification execution modes, from inexact through exact to exact even while idle.
 */
namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationExecuteMode
	{
		Inexact,
		Exact,
		ExactAndAllowWhileIdle
	}
}
