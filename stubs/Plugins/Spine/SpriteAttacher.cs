// Stand-in for the Spine runtime's Unity modules (skeletal animation renderer),
// Spine.Unity.Modules: SpriteAttacher, which shows a sprite in a skeleton slot. Nothing is drawn;
// the slot name and the sprite are kept.
using UnityEngine;

namespace Spine.Unity.Modules
{
	public class SpriteAttacher : MonoBehaviour
	{
		public string slot;
		public Sprite sprite;
	}
}
