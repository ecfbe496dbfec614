using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using TimelineIntegration;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using Object = UnityEngine.Object;

// One class, since the stand-in engine's frame loop is shared
public class InstantTimelineTests
{
	class Trigger : INotification, ITimelineTrigger
	{
		public int Fired;
		public void OnFire() => Fired++;
	}

	class Notification : INotification { }

	static InstantTimeline Timeline(params (double, INotification)[] markers)
	{
		var asset = new PlayableAsset { duration = 1 };
		asset.markers.AddRange(markers);
		return new InstantTimeline(asset);
	}

	// Runs frames of 0.1 s until the play ends or the frames run out
	static UniTask<T> Run<T>(UniTask<T> play, int frames = 100)
	{
		// Returning the task, not its result, lets callers cap the frames and check IsCompleted
		// themselves.
		for (int i = 0; i < frames && !play.IsCompleted; i++)
		{
			Engine.RunFrame(0.1f);
		}
		return play;
	}

	[Fact]
	public void PlayEndsCompletedAndFiresTriggers()
	{
		var trigger = new Trigger();
		var timeline = Timeline((0.5, trigger), (0.6, new Notification()));
		var play = timeline.Play();
		Assert.Equal(TimelineStatus.Running, timeline.Status);
		Assert.Equal(TimelineStatus.Completed, Run(play).GetResult().EndStatus);
		Assert.Equal(TimelineStatus.Completed, timeline.Status);
		Assert.Equal(1, trigger.Fired);
		Assert.True(timeline.Director == null);
	}

	[Theory]
	[InlineData(true, 1)]
	[InlineData(false, 0)]
	public void CancelEndsKilledAndJumpsToTheEndWhenAsked(bool completeOnCancel, int fired)
	{
		var trigger = new Trigger();
		var timeline = Timeline((0.9, trigger));
		timeline.CompleteOnCancel = completeOnCancel;
		using var source = new CancellationTokenSource();
		var play = timeline.Play(source.Token);
		// One frame leaves the director at 0.1 s, short of the 0.9 s marker, so the trigger fires
		// only if cancelling jumps to the end.
		Engine.RunFrame(0.1f);
		source.Cancel();
		Assert.Equal(TimelineStatus.Killed, Run(play).GetResult().EndStatus);
		Assert.Equal(fired, trigger.Fired);
	}

	[Fact]
	public void HoldCompletesAtTheEndAndLoopOnlyEndsByToken()
	{
		var hold = Timeline();
		hold.SetWrapMode(DirectorWrapMode.Hold);
		Assert.Equal(TimelineStatus.Completed, Run(hold.Play(), 11).GetResult().EndStatus);

		var loop = Timeline();
		loop.SetWrapMode(DirectorWrapMode.Loop);
		using var source = new CancellationTokenSource();
		// Thirty-five frames pass the 1 s end three times, yet Loop keeps the play running until
		// the token is cancelled.
		var play = Run(loop.Play(source.Token), 35);
		Assert.False(play.IsCompleted);
		source.Cancel();
		Assert.Equal(TimelineStatus.Killed, Run(play).GetResult().EndStatus);
	}

	[Fact]
	public void PausedPlayWaitsAndRestartGoesOnFromThePausePoint()
	{
		var timeline = Timeline();
		// Five frames reach 0.5 s. After twenty paused frames, six more finish the play only if it
		// resumes from 0.5 s rather than from zero.
		var play = Run(timeline.Play(), 5);
		timeline.Pause();
		Assert.False(Run(play, 20).IsCompleted);
		timeline.Restart();
		Assert.Equal(TimelineStatus.Completed, Run(play, 6).GetResult()?.EndStatus);
	}

	[Fact]
	public void DisposeWhilePlayingCancelsThePlay()
	{
		var timeline = Timeline();
		var play = Run(timeline.Play(), 2);
		timeline.Dispose();
		Assert.Throws<OperationCanceledException>(() => Run(play, 3).GetResult());
	}

	[Fact]
	public void BindingMatchesNamesAndExactTypes()
	{
		var timeline = Timeline();
		var outputs = timeline.PlayableAsset.outputs;
		foreach (var (name, type) in new[] { ("MainCamera", typeof(GameObject)), ("SubCamera", typeof(Behaviour)), ("camera", typeof(MonoBehaviour)) })
		{
			outputs.Add(new PlayableBinding { streamName = name, sourceObject = new Object(), outputTargetType = type });
		}
		var director = timeline.Director;
		Object Bound(int output) => director.GetGenericBinding(outputs[output].sourceObject);
		var first = new GameObject("first");
		var second = new GameObject("second");

		// Both "MainCamera" and "SubCamera" take the GameObject, even the output typed Behaviour;
		// "camera", typed MonoBehaviour, stays unbound.
		timeline.BindAll(first, "Camera");
		Assert.Same(first, Bound(0));
		Assert.Same(first, Bound(1));
		Assert.Null(Bound(2));

		timeline.BindAll<Behaviour>(second);
		Assert.Same(second, Bound(1));
		Assert.Null(Bound(2));

		// BindSingle throws when no output name matches, while BindAll with the same name binds
		// nothing and leaves earlier bindings as they were.
		director.BindSingle(second, "Camera");
		Assert.Same(second, Bound(0));
		Assert.Throws<InvalidOperationException>(() => director.BindSingle(first, "Light"));
		director.BindAll(first, "Light");
		Assert.Same(second, Bound(0));
	}
}
