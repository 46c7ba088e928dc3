using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Effect : Dictionary<string, CEffects>
	{
		/// <summary>
		/// Keys each effect by "{Skill}.{Name}", the skill (or unit) index and the animation event
		/// name, the way GameUnit builds its key; a repeated key keeps the last row.
		/// </summary>
		public Effect(TBL.Reader data)
		{
			foreach (var item in data.Effects) {
				this [string.Format ("{0}.{1}", item.Value.Skill, item.Value.Name)] = item.Value;
			}
		}
	}
}
