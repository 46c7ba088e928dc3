// Stand-in for the Spine runtime's Unity component (skeletal animation renderer), Spine.Unity:
// SkeletonAnimation. Nothing is drawn. It keeps the animation name, loop and timeScale, reads its
// skeleton data from the Spine JSON export in skeletonJSON (set by the prefab; none gives an empty
// skeleton), and advances its AnimationState by Time.deltaTime * timeScale every frame.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public TextAsset skeletonJSON;
		public bool loop;
		public float timeScale = 1f;

		[NonSerialized] private Skeleton _skeleton;
		[NonSerialized] private AnimationState _state;

		public Skeleton skeleton { get { Initialize(); return _skeleton; } }
		public AnimationState state { get { Initialize(); return _state; } }

		// Setting a name starts it on track 0 with the current loop flag, unless it already plays
		// with that flag; an empty name is ignored.
		public string AnimationName
		{
			get
			{
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.ToString();
			}
			set
			{
				TrackEntry entry = state.GetCurrent(0);
				if (entry != null && entry.ToString() == value && entry.loop == loop)
					return;
				if (string.IsNullOrEmpty(value))
					return;
				state.SetAnimation(0, value, loop);
			}
		}

		private void Initialize()
		{
			if (_skeleton != null)
				return;
			SkeletonData data = new SkeletonData(skeletonJSON == null ? null : skeletonJSON.text);
			_skeleton = new Skeleton(data);
			_state = new AnimationState(data);
		}

		private void Update()
		{
			if (_state != null)
				_state.Update(Time.deltaTime * timeScale);
		}
	}
}
