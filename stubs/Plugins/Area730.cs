// Stand-in for Area730 Android notifications: keeps and prints what is scheduled.
using System;
using System.Collections.Generic;

namespace Area730.Notifications;

public class Notification
{
    public int id;
    public string title, body, smallIcon, largeIcon, sound, ticker;
    public long delay;
}

public class NotificationBuilder
{
    Notification _n = new Notification();

    public NotificationBuilder(int id, string title, string body)
    {
        _n.id = id;
        _n.title = title;
        _n.body = body;
    }

    public NotificationBuilder setDelay(long ms) { _n.delay = ms; return this; }
    public NotificationBuilder setSmallIcon(string s) { _n.smallIcon = s; return this; }
    public NotificationBuilder setLargeIcon(string s) { _n.largeIcon = s; return this; }
    public NotificationBuilder setSound(string s) { _n.sound = s; return this; }
    public NotificationBuilder setTicker(string s) { _n.ticker = s; return this; }
    public Notification build() { return _n; }
}

public static class AndroidNotifications
{
    public static List<Notification> scheduled = new List<Notification>();

    public static void scheduleNotification(Notification n)
    {
        scheduled.Add(n);
        Console.WriteLine("NOTIFICATION in " + n.delay / 1000 + "s: " + n.title + ": " + n.body);
    }

    /// <summary>
    /// Both only empty the list here; in the plugin, cancelAll drops pending notifications and
    /// clearAll removes the ones already shown.
    /// </summary>
    public static void cancelAll() { scheduled.Clear(); }
    public static void clearAll() { scheduled.Clear(); }
}
