// Stand-in for ELAN, Easy Local Android Notifications (global ELANNotification, EnumTimeType): send() prints the
// notification (id, title, message, delay); cancel() prints that its ID is cancelled.
using UnityEngine;

public enum EnumTimeType { seconds }

public class ELANNotification {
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
	}

	public void cancel() {
		Debug.Log("Notification " + ID + " cancelled");
	}
}
