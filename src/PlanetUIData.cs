/// <summary>
/// Carries one planet's display text, icon name, earth and lock flags, and table row.
/// </summary>
public class PlanetUIData
{
	public bool isEarth = false;
	public string name;
	public string planetIcon;
	public string descText;
	public bool isLocked = false;
	public string lockDescription;
	public TBL.Data.CPlanet tableData = default(TBL.Data.CPlanet);
}
