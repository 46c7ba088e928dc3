using System.Collections.Generic;

namespace Table.Ganerate
{
	/// <summary>
	/// Box ids that open at once. GenerateData builds it before ArmBox and hands it over; no
	/// column of the box table marks such boxes, so it stays empty, and nothing reads it.
	/// </summary>
	public class InstOpenBox : List<int>
	{
	}
}
