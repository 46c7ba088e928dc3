// Stand-in for the Spine runtime (skeletal animation renderer), Spine: Skeleton, SkeletonData,
// Animation, Event and EventData. The skeleton data is read from a Spine JSON export, of which only
// the "animations" part is used: each animation's duration (its last key time) and its keyed events
// ("events": [{"time": t, "name": n}]). An animation the data does not hold plays with duration 0.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Spine
{
	public class Skeleton
	{
		private readonly SkeletonData data;

		internal Skeleton(SkeletonData data)
		{
			this.data = data;
		}

		public SkeletonData Data { get { return data; } }

		// A skin only changes what is drawn.
		public void SetSkin(string skinName)
		{
		}
	}

	public class SkeletonData
	{
		private readonly List<Animation> animations = new List<Animation>();

		public List<Animation> Animations { get { return animations; } }

		internal SkeletonData(string json)
		{
			if (string.IsNullOrEmpty(json))
				return;
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement anims;
				if (!doc.RootElement.TryGetProperty("animations", out anims))
					return;
				foreach (JsonProperty a in anims.EnumerateObject())
				{
					Animation animation = new Animation(a.Name, LastKeyTime(a.Value));
					JsonElement events;
					if (a.Value.TryGetProperty("events", out events))
					{
						foreach (JsonElement e in events.EnumerateArray())
						{
							JsonElement t;
							float time = e.TryGetProperty("time", out t) ? t.GetSingle() : 0f;
							animation.events.Add(new Event(new EventData(e.GetProperty("name").GetString()), time));
						}
					}
					animations.Add(animation);
				}
			}
		}

		private static float LastKeyTime(JsonElement e)
		{
			float last = 0f;
			if (e.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in e.EnumerateObject())
				{
					if (p.Name == "time" && p.Value.ValueKind == JsonValueKind.Number)
						last = Math.Max(last, p.Value.GetSingle());
					else
						last = Math.Max(last, LastKeyTime(p.Value));
				}
			}
			else if (e.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in e.EnumerateArray())
					last = Math.Max(last, LastKeyTime(item));
			}
			return last;
		}

		internal Animation FindAnimation(string name)
		{
			for (int n = 0; n < animations.Count; n++)
			{
				if (animations[n].Name == name)
					return animations[n];
			}
			return new Animation(name, 0f);
		}
	}

	public class Animation
	{
		private readonly string name;
		private readonly float duration;
		internal readonly List<Event> events = new List<Event>();

		internal Animation(string name, float duration)
		{
			this.name = name;
			this.duration = duration;
		}

		public string Name { get { return name; } }
		public float Duration { get { return duration; } }
	}

	public class EventData
	{
		private readonly string name;

		internal EventData(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }
	}

	public class Event
	{
		private readonly EventData data;
		internal readonly float time;

		internal Event(EventData data, float time)
		{
			this.data = data;
			this.time = time;
		}

		public EventData Data { get { return data; } }
	}
}
