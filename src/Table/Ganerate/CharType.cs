using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class CharType : Dictionary<int, List<CCharacter>>
	{
		/// <summary>
		/// Lists the characters of each unit type (Type1) in table order.
		/// </summary>
		public CharType(TBL.Reader data)
		{
			foreach (var item in data.Character) {
				if (!this.ContainsKey (item.Value.Type1)) {
					this [item.Value.Type1] = new List<CCharacter> ();
				}
				this [item.Value.Type1].Add (item.Value);
			}
		}
	}
}
