/*
 * Plays a timeline asset on a temporary GameObject that it creates and owns, and lets callers
 * await it with UniTask, pausing, resuming or cancelling along the way. The constructor builds
 * that object with a PlayableDirector and a trigger receiver, and the bind methods forward to the
 * director extensions. Play starts the director, then checks Completed every Update until it
 * reports done or the token cancels. It then sets the final status, optionally jumps to the end,
 * and destroys the object. Pause and Restart share the saved time and the Paused status, which
 * Completed reads so that a paused timeline is not treated as finished.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using Cysharp.Threading.Tasks;
using System.Threading;

namespace TimelineIntegration
{
	/// <summary>
	/// タイムラインを利用し、UniTask上でキャンセルや一時停止を可能にするクラス
	/// </summary>
	public class InstantTimeline : IDisposable
	{
		/// <summary>
		/// When true, a cancelled play jumps to the last frame before teardown, so bound objects
		/// end in their final state.
		/// </summary>
		public bool CompleteOnCancel { get; set; } = true;

		private GameObject _instance;
		/// <summary>
		/// Director time captured by Pause and restored by Restart.
		/// </summary>
		private double _pausedTime = 0;

		public PlayableAsset PlayableAsset { get; private set; }	// 再生するタイムラインデータ
		public PlayableDirector Director { get; private set; }
		public TimelineStatus Status { get; private set; } = TimelineStatus.Idle;
		public TimelineTriggerReceiver Receiver { get; private set; }

		public InstantTimeline(PlayableAsset playable)
		{
			_instance = new GameObject("TemporaryTimelinePlayer");

			Director = _instance.AddComponent<PlayableDirector>();
			// タイムラインのセット
			PlayableAsset = playable;
			Director.playableAsset = PlayableAsset;
			// 持続時間外では何も保持しない
			Director.extrapolationMode = DirectorWrapMode.None;
			Director.playOnAwake = false;
			// 専用のトリガーレシーバーをアタッチ
			Receiver = _instance.AddComponent<TimelineTriggerReceiver>();
		}

		/// <summary>持続時間外の動作モードを切り替える</summary>
		public void SetWrapMode(DirectorWrapMode mode)
		{
			Director.extrapolationMode = mode;
		}

		/// <summary>
		/// 指定したトラック名を持った全てのバインディングを一つのゲームオブジェクトにバインドする
		/// </summary>
		public void BindAll(UnityEngine.Object targetObject, string trackName)
		{
			Director.BindAll(targetObject, trackName);
		}

		/// <summary>
		/// バインディングに指定のタイプを割り当てている全てを同一のゲームオブジェクトにバインドする
		/// </summary>
		public void BindAll<T>(UnityEngine.Object targetObject)
		{
			Director.BindAll<T>(targetObject);
		}

		/// <summary>
		/// 再生が終了するまで待つ
		/// </summary>
		/// <exception cref="OperationCanceledException"></exception>
		public async UniTask<SeqenceResult> Play(CancellationToken token = default)
		{
			Status = TimelineStatus.Running;
			OnStart();

			// Idle→Running→Killed or Completedの順に状態が遷移
			bool canceled = await WaitForComplete(token);

			// キャンセルされたときにタイムライン再生インスタンスが削除された状態だった場合、タイムライン全体がキャンセルされているので明示的に例外を投げる
			if (Director == null)
			{
				throw new OperationCanceledException();
			}

			Status = canceled ? TimelineStatus.Killed : TimelineStatus.Completed;
			OnFinish(Status);
			return new SeqenceResult(Status);
		}

		#region イベント実行
		/// <summary>再生開始前に実行するイベント</summary>
		void OnStart()
		{
			Director.Play();
		}
		/// <summary>再生終了後に実行するイベント</summary>
		void OnFinish(TimelineStatus endStatus)
		{
			// もし途中でキャンセルされたときにタイムラインの再生を終了状態にする
			if (CompleteOnCancel && endStatus == TimelineStatus.Killed)
			{
				// Setting time to duration and calling Evaluate applies the final frame at once,
				// because the director is stopped and destroyed right after.
				Director.time = Director.duration;
				Director.Evaluate();
			}
			if (_instance != null)
			{
				// Destroy is deferred to the end of the frame, so the Stop call below still
				// reaches the director.
				UnityEngine.Object.Destroy(_instance);
			}
			Director?.Stop();
		}
		#endregion

		/// <summary>一時停止する</summary>
		public void Pause()
		{
			Status = TimelineStatus.Paused;
			// Saved before Stop so that Restart can resume from this point.
			_pausedTime = Director.time;
			Director.Stop();
		}

		/// <summary>一時停止から再開させる</summary>
		public void Restart()
		{
			Status = TimelineStatus.Running;
			Director.Play();
			// Time is restored after Play starts the director again, so playback continues from
			// where Pause left it.
			Director.time = _pausedTime;
		}

		async UniTask<bool> WaitForComplete(CancellationToken token)
		{
			// Completed is checked once per Update. On cancellation, SuppressCancellationThrow
			// returns true instead of throwing, and Play maps that to Killed.
			return await UniTask.WaitUntil(Completed, PlayerLoopTiming.Update, token).SuppressCancellationThrow();
		}

		bool Completed()
		{
			// キャンセルされたときにタイムライン再生インスタンスが削除される場合は再生完了
			if (Director == null)
			{
				return true;
			}
			switch (Director.extrapolationMode)
			{
				case DirectorWrapMode.None:
					// PlayableState == 再生中でない場合
					return Director.state != PlayState.Playing && Status != TimelineStatus.Paused;
				case DirectorWrapMode.Hold:
					// 持続時間でピタリと止まる場合があるので持続時間以上になった場合は再生完了とみなす
					return (Director.time >= Director.duration) && Status != TimelineStatus.Paused;
				case DirectorWrapMode.Loop:
					// Loop never finishes on its own; only cancellation or destruction of the
					// director ends the wait.
					return false;
				default:
					// Any other mode counts as finished on the first check.
					return true;
			}
		}

		public void Dispose()
		{
			if (_instance != null)
			{
				UnityEngine.Object.Destroy(_instance);
			}
		}
	}

	/// <summary>シーケンスの結果</summary>
	public class SeqenceResult
	{
		public TimelineStatus EndStatus { get; private set; }

		public SeqenceResult(TimelineStatus status)
		{
			EndStatus = status;
		}
	}
}
