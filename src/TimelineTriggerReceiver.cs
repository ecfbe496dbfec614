/*
 * Forwards timeline notifications that implement ITimelineTrigger to their own OnFire and ignores
 * all others; InstantTimeline attaches it to its player object.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace TimelineIntegration
{
	public interface ITimelineTrigger
	{
		void OnFire();
	}

	public class TimelineTriggerReceiver : MonoBehaviour, INotificationReceiver
	{
		public virtual void OnNotify(Playable origin, INotification notification, object context)
		{
			// インターフェイスとして指定した機能を実行する
			if (notification is ITimelineTrigger trigger)
			{
				trigger.OnFire();
			}
		}
	}
}
