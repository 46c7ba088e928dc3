// Stand-in for the Spine runtime (skeletal animation renderer), Spine: AnimationState, TrackEntry
// and their delegates. Nothing is drawn; each track plays one animation at a time for its duration,
// advanced by SkeletonAnimation in the engine's frame loop, and fires Start, Event, Complete (at the
// end of each play or loop) and End (when the entry is replaced or the queued one takes over).
using System;
using System.Collections.Generic;

namespace Spine
{
	public class TrackEntry
	{
		internal Animation animation;
		internal bool loop;
		internal float delay;
		internal float time;
		internal bool completed;
		internal TrackEntry next;

		internal TrackEntry(Animation animation, bool loop)
		{
			this.animation = animation;
			this.loop = loop;
		}

		public override string ToString()
		{
			return animation.Name;
		}
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);

		public event TrackEntryDelegate Start;
		public event TrackEntryDelegate End;
		public event TrackEntryDelegate Complete;
		public event TrackEntryEventDelegate Event;

		private readonly SkeletonData data;
		private readonly List<TrackEntry> tracks = new List<TrackEntry>();

		internal AnimationState(SkeletonData data)
		{
			this.data = data;
		}

		internal TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks[trackIndex] : null;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			while (tracks.Count <= trackIndex)
				tracks.Add(null);
			TrackEntry old = tracks[trackIndex];
			TrackEntry entry = new TrackEntry(data.FindAnimation(animationName), loop);
			tracks[trackIndex] = entry;
			if (old != null && End != null)
				End(old);
			if (Start != null)
				Start(entry);
			return entry;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			if (last == null)
				return SetAnimation(trackIndex, animationName, loop);
			while (last.next != null)
				last = last.next;
			TrackEntry entry = new TrackEntry(data.FindAnimation(animationName), loop);
			// A delay of 0 or less counts from the end of the entry before it.
			entry.delay = delay <= 0f ? Math.Max(last.animation.Duration + delay, 0f) : delay;
			last.next = entry;
			return entry;
		}

		internal void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks[i];
				if (entry == null)
					continue;
				float before = entry.time;
				float after = before + delta;
				entry.time = after;
				float duration = entry.animation.Duration;

				bool complete;
				if (entry.loop)
				{
					if (duration <= 0f)
					{
						complete = true;
					}
					else
					{
						float from = before % duration, to = after % duration;
						complete = Math.Floor(after / duration) > Math.Floor(before / duration);
						if (complete)
						{
							if (!FireEvents(i, entry, from, duration))
								continue;
							from = 0f;
						}
						if (!FireEvents(i, entry, from, to))
							continue;
					}
				}
				else
				{
					if (!FireEvents(i, entry, before, Math.Min(after, duration + 0.0001f)))
						continue;
					complete = !entry.completed && after >= duration;
				}

				if (complete)
				{
					entry.completed = true;
					if (Complete != null)
						Complete(entry);
					if (tracks[i] != entry)
						continue;
				}

				if (entry.next != null && entry.time >= entry.next.delay)
				{
					TrackEntry next = entry.next;
					tracks[i] = next;
					if (End != null)
						End(entry);
					if (tracks[i] == next && Start != null)
						Start(next);
				}
			}
		}

		// Fires the events keyed in [from, to). Returns false when a handler replaced the entry.
		private bool FireEvents(int trackIndex, TrackEntry entry, float from, float to)
		{
			List<Event> events = entry.animation.events;
			for (int n = 0; n < events.Count; n++)
			{
				if (events[n].time < from || events[n].time >= to)
					continue;
				if (Event != null)
					Event(entry, events[n]);
				if (tracks[trackIndex] != entry)
					return false;
			}
			return true;
		}
	}
}
