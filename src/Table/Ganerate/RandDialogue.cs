using System.Collections.Generic;

namespace Table.Ganerate
{
	public class RandDialogue : List<int>
	{
		/// <summary>
		/// The dialogue ids a stage may pick at random, in table order.
		/// </summary>
		public RandDialogue(TBL.Reader data)
		{
			foreach (var item in data.RandDialogue) {
				this.Add (item.Value.DialogueID);
			}
		}
	}
}
