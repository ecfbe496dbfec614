/*
 * Play moves Idle to Running, then to Completed or Killed; Pause sets Paused.
 */
namespace TimelineIntegration
{
	/// <summary>タイムラインの再生状態</summary>
	public enum TimelineStatus
	{
		Idle = 0,
		Running = 1,
		Paused = 2,
		Completed = 3,
		Killed = 4,
	}
}
