// Stand-in for Unity's Playables and Timeline: a director that plays an asset's markers as the frames pass.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum DirectorWrapMode { Hold, Loop, None }

	public enum PlayState { Paused, Playing }

	public struct Playable { }

	public interface INotification { }

	public interface INotificationReceiver
	{
		void OnNotify(Playable origin, INotification notification, object context);
	}

	public struct PlayableBinding
	{
		public string streamName { get; set; }
		public Object sourceObject { get; set; }
		public Type outputTargetType { get; set; }
	}

	/// <summary>
	/// Unlike Unity, where PlayableAsset is an abstract ScriptableObject with a read-only duration
	/// and a read-only enumeration of outputs, this stub is a plain class whose duration and
	/// outputs list can be set directly.
	/// </summary>
	public class PlayableAsset
	{
		public double duration { get; set; }
		public List<PlayableBinding> outputs { get; } = new List<PlayableBinding>();
		/// <summary>Stands in for a Timeline's marker track</summary>
		public List<(double time, INotification notification)> markers { get; } = new List<(double, INotification)>();
	}

	public class PlayableDirector : Behaviour
	{
		readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
		double evaluated;	// markers up to this time have been sent

		public PlayableAsset playableAsset { get; set; }
		public DirectorWrapMode extrapolationMode { get; set; }
		public bool playOnAwake { get; set; }
		public double time { get; set; }
		public double duration => playableAsset.duration;
		public PlayState state { get; private set; }

		public PlayableDirector()
		{
			Engine.callbacks.Add(Advance);
		}

		public void Play() => state = PlayState.Playing;

		public void Stop()
		{
			state = PlayState.Paused;
			time = evaluated = 0;
		}

		/// <summary>Sends the markers passed since the last evaluation to the receivers on this GameObject</summary>
		public void Evaluate()
		{
			foreach (var (at, notification) in playableAsset.markers)
			{
				if (at > evaluated && at <= time)
				{
					foreach (var receiver in gameObject.components)
					{
						(receiver as INotificationReceiver)?.OnNotify(new Playable(), notification, null);
					}
				}
			}
			evaluated = time;
		}

		public void SetGenericBinding(Object key, Object value) => bindings[key] = value;

		public Object GetGenericBinding(Object key) => bindings.GetValueOrDefault(key);

		bool Advance()
		{
			if (this == null)
			{
				return false;
			}
			if (state != PlayState.Playing)
			{
				return true;
			}
			double next = time + Time.deltaTime;
			time = Math.Min(next, duration);
			Evaluate();
			if (next >= duration && extrapolationMode == DirectorWrapMode.None)
			{
				Stop();
			}
			else if (next >= duration && extrapolationMode == DirectorWrapMode.Loop)
			{
				evaluated = 0;
				time = next % duration;
				Evaluate();
			}
			return true;
		}
	}
}
