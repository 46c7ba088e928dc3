/*
 * Keys standby rows by CharIdx; a later duplicate replaces the earlier.
 */
namespace Table.Ganerate
{
	public class Standby : System.Collections.Generic.Dictionary<int, TBL.Data.CStandby>
	{
		public Standby(TBL.Reader data)
		{
			foreach( var item in data.Standby)
			{
				this[item.Value.CharIdx] = item.Value;
			}
		}
	}
}
