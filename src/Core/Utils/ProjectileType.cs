namespace Core.Utils
{
	/// <summary>
	/// Type column of the Projectile table; 0 is a plain projectile.
	/// </summary>
	public enum ProjectileType
	{
		Missile = 1,
	}
}
