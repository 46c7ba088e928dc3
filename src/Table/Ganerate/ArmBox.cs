using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class ArmBox : Dictionary<int, List<CArmsBox>>
	{
		protected InstOpenBox instOpenBox;

		/// <summary>
		/// Lists the reward rows of each box (BoxID) in table order.
		/// </summary>
		public ArmBox(TBL.Reader data, InstOpenBox instOpenBox)
		{
			this.instOpenBox = instOpenBox;
			foreach (var item in data.ArmsBox) {
				if (!this.ContainsKey (item.Value.BoxID)) {
					this [item.Value.BoxID] = new List<CArmsBox> ();
				}
				this [item.Value.BoxID].Add (item.Value);
			}
		}

		/// <summary>
		/// The rows of a box, or null for an unknown box.
		/// </summary>
		public List<CArmsBox> GetBox(int boxID)
		{
			List<CArmsBox> box;
			this.TryGetValue (boxID, out box);
			return box;
		}
	}
}
