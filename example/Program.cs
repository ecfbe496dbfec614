// Plays a timeline on the stand-in engine; this program runs the frames that the engine would.
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using TimelineIntegration;
using UnityEngine;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

var asset = new PlayableAsset { duration = 1 };
asset.outputs.Add(new PlayableBinding { streamName = "Camera Track", sourceObject = new Object(), outputTargetType = typeof(GameObject) });
asset.outputs.Add(new PlayableBinding { streamName = "Light Track", sourceObject = new Object(), outputTargetType = typeof(GameObject) });
asset.markers.Add((0.5, new Marker()));

// The camera object is bound by the name "Camera", and the next line reads it back from the
// director, keyed by the Camera Track's source object.
var timeline = new InstantTimeline(asset);
timeline.BindAll(new GameObject("Main Camera"), "Camera");
Console.WriteLine($"Camera Track is bound to {timeline.Director.GetGenericBinding(asset.outputs[0].sourceObject).name}");
Console.WriteLine($"First play: {Run(timeline.Play()).EndStatus}");

// The second play uses a new timeline on the same asset; one 0.25 s frame leaves it short of the
// 0.5 s marker before the token is cancelled.
using var source = new CancellationTokenSource();
var play = new InstantTimeline(asset).Play(source.Token);
Engine.RunFrame(0.25f);
source.Cancel();
Console.WriteLine($"Second play, cancelled at 0.25 s: {Run(play).EndStatus}");

// Runs frames of 0.1 s until the play ends
static T Run<T>(UniTask<T> play)
{
	// There is no frame limit, so a play that never ends keeps this loop running.
	while (!play.IsCompleted)
	{
		Engine.RunFrame(0.1f);
	}
	return play.GetResult();
}

class Marker : INotification, ITimelineTrigger
{
	public void OnFire() => Console.WriteLine("Marker fired");
}
