namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
		//Add specific icons.
		//Copy icon file into /Assets/Plugins/Android/res/drawable folder.
		Bell,
		/// <summary>
		/// Bell is 0, so Biohazard is 1, and later icons follow declaration order.
		/// </summary>
		Biohazard,
		Clock,
		Cloud,
		Coin,
		Crown,
		Diamond,
		Dollar,
		Event,
		Gear,
		Heart,
		Message,
		Power,
		Return,
		Save,
		Search,
		Skull,
		Star,
		Sync,
		Wrench,
	};
}
