using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class StillImageList : List<CStillImage>
	{
	}

	public class StillImage : Dictionary<int, StillImageList>
	{
		/// <summary>
		/// Lists the rows of each still image (ImageID) in table order.
		/// </summary>
		public StillImage(TBL.Reader data)
		{
			foreach (var item in data.StillImage) {
				if (!this.ContainsKey (item.Value.ImageID)) {
					this [item.Value.ImageID] = new StillImageList ();
				}
				this [item.Value.ImageID].Add (item.Value);
			}
		}
	}
}
