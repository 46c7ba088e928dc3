using System.Collections.Generic;
using TBL.Data;

namespace Table.Ganerate
{
	public class Sound : Dictionary<string, CSound>
	{
		/// <summary>
		/// Keys each sound by "{Skill}.{Name}", the skill index and the animation event name, the
		/// way GameUnit builds its key; a repeated key keeps the last row.
		/// </summary>
		public Sound(TBL.Reader data)
		{
			foreach (var item in data.Sound) {
				this [string.Format ("{0}.{1}", item.Value.Skill, item.Value.Name)] = item.Value;
			}
		}
	}
}
