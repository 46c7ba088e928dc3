using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class DialogueList : List<CDialogue>
	{
	}

	public class Dialogue : Dictionary<int, DialogueList>
	{
		/// <summary>
		/// Lists the lines of each dialogue (DialogueID) in table order, which is the order they
		/// are shown in.
		/// </summary>
		public Dialogue(TBL.Reader data)
		{
			foreach (var item in data.Dialogue) {
				if (!this.ContainsKey (item.Value.DialogueID)) {
					this [item.Value.DialogueID] = new DialogueList ();
				}
				this [item.Value.DialogueID].Add (item.Value);
			}
		}
	}
}
