// Stand-in for ELAN, Easy Local Android Notifications (global ELANNotification, EnumTimeType): send() prints the
// notification (id, title, message, delay) and keeps it in an in-memory schedule; cancel() removes it by ID.
using System.Collections.Generic;
using UnityEngine;

public enum EnumTimeType { seconds }

public class ELANNotification {
	// The notifications sent and not cancelled, in this process.
	public static readonly List<ELANNotification> schedule = new List<ELANNotification>();

	public int ID;
	public string title = "";
	public string message = "";
	public string fullClassName = "";
	public int delay;
	public EnumTimeType delayTypeTime = EnumTimeType.seconds;
	public int repetition;
	public bool useSound;
	public bool useVibration;

	public void send() {
		Debug.Log("Notification " + ID + ": \"" + title + "\" \"" + message + "\" in " + delay + " " + delayTypeTime);
		lock (schedule) {
			schedule.RemoveAll(n => n.ID == ID);
			schedule.Add(this);
		}
	}

	public void cancel() {
		Debug.Log("Notification " + ID + " cancelled");
		lock (schedule) {
			schedule.RemoveAll(n => n.ID == ID);
		}
	}
}
