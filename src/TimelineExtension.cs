/*
 * Binds a director's timeline outputs to a single target object, choosing outputs by a substring
 * of their stream name or by their exact output type. InstantTimeline forwards its bind calls to
 * these methods.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

namespace TimelineIntegration
{
	/// <summary>タイムラインに関する拡張</summary>
	public static class TimelineExtension
	{
		/// <summary>指定されたトラックの名前に一致する最初のトラックを特定のオブジェクトにバインドする</summary>
		/// <param name="director">PlayableDirector</param>
		/// <param name="targetObject">バインドするゲームオブジェクト</param>
		/// <param name="trackName">トラックの名前</param>
		public static void BindSingle(this PlayableDirector director, UnityEngine.Object targetObject, string trackName)
		{
			// First throws InvalidOperationException when no stream name contains trackName.
			// Contains is a case-sensitive substring match, so "Anim" also matches "Animation
			// Track".
			var track = director.playableAsset.outputs.First(c => c.streamName.Contains(trackName));
			director.SetGenericBinding(track.sourceObject, targetObject);
		}
		/// <summary>指定されたトラックの名前に一致する全てのバインドを特定のオブジェクトにバインドする</summary>
		/// <param name="director">PlayableDirector</param>
		/// <param name="targetObject">バインドするゲームオブジェクト</param>
		/// <param name="trackName">トラックの名前</param>
		public static void BindAll(this PlayableDirector director, UnityEngine.Object targetObject, string trackName)
		{
			// When nothing matches, nothing is bound and no exception is thrown.
			foreach (var track in director.playableAsset.outputs.Where(c => c.streamName.Contains(trackName)))
			{
				director.SetGenericBinding(track.sourceObject, targetObject);
			}
		}
		/// <summary>指定されたトラックのタイプに一致する全てのバインドを特定のオブジェクトにバインドする</summary>
		/// <typeparam name="T">トラックの対象タイプ</typeparam>
		/// <param name="director">PlayableDirector</param>
		/// <param name="targetObject">バインドするゲームオブジェクト</param>
		public static void BindAll<T>(this PlayableDirector director, UnityEngine.Object targetObject)
		{
			// The type comparison is exact, so outputs whose target type only derives from T are
			// not bound.
			foreach (var track in director.playableAsset.outputs.Where(c => c.outputTargetType == typeof(T)))
			{
				director.SetGenericBinding(track.sourceObject, targetObject);
			}
		}
	}
}
