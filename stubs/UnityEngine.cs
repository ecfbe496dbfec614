// Stand-in for the Unity engine: objects, components and a frame loop that runs only when the host calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equals stays by reference, so objects stay usable as keys
	public class Object
	{
		internal bool destroyed;
		public string name { get; set; }

		/// <summary>Takes effect at the end of the current frame; a GameObject takes its components with it</summary>
		public static void Destroy(Object obj)
		{
			Engine.destroys.Add(obj);
			if (obj is GameObject gameObject)
			{
				Engine.destroys.AddRange(gameObject.components);
			}
		}

		// As in Unity, a destroyed object equals null
		static bool Dead(Object obj) => obj is null || obj.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour { }

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Engine
	{
		// A callback that returns false is not called again
		internal static readonly List<Func<bool>> callbacks = new List<Func<bool>>();
		internal static readonly List<Object> destroys = new List<Object>();

		/// <summary>Runs one frame of the given seconds: the per-frame callbacks in the order they were added, then the destroys asked for</summary>
		public static void RunFrame(float seconds)
		{
			Time.deltaTime = seconds;
			foreach (var callback in callbacks.ToArray())
			{
				if (!callback())
				{
					callbacks.Remove(callback);
				}
			}
			destroys.ForEach(obj => obj.destroyed = true);
			destroys.Clear();
		}
	}
}
