/*
 * Schedules and cancels local notifications through the Area730 Android notification library. Each
 * scheduled notification takes the shared static ID, which is then incremented.
 */
using UnityEngine;

using Area730;
using Area730.Notifications;

public class NBNotificationManager {

	public NBNotificationManager(){
	}

	public static int AndroidNotifID = 1; //Incrementing on Android

	public static void CancelAllNotifications(){

		AndroidNotifications.cancelAll();
		AndroidNotifications.clearAll();
	}

	public static void ScheduleNotification(System.DateTime  fDate, string titleText, string bodyText, string actionText, int badgeNumber = -1){

		System.DateTime utcNow = System.DateTime.UtcNow;

		// fDate is subtracted from UTC now with no conversion, so it is expected in UTC.
		System.TimeSpan duration = fDate.Subtract(utcNow);
	
		// Integer division drops fractions, so 90.7 seconds becomes 90. A past fDate gives a
		// negative delay.
		long secDelay = (duration.Ticks / System.TimeSpan.TicksPerSecond);

		TRGame.Log ("secDelay: " + secDelay);

		Area730.Notifications.NotificationBuilder builder = new Area730.Notifications.NotificationBuilder(AndroidNotifID, titleText, bodyText);
		// The delay is given in milliseconds, so 90 seconds becomes 90000.
		builder.setDelay(1000 * secDelay).setSmallIcon("alarm_icon_small").setLargeIcon("alarm_icon_large").setSound("notification").setTicker(bodyText);
		
		AndroidNotifications.scheduleNotification(builder.build());

		AndroidNotifID++;
	}
	
}
