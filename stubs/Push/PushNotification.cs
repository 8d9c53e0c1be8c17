// Stand-in for the push notification plugin (remote pushes and local notifications): it logs what
// it is asked to schedule or clear; no notification is ever shown or delivered here.
using System.Collections.Generic;
using UnityEngine;

public interface IPushImpl {
    int ScheduleLocalNotification(string body, int deltaSeconds, string userInfo);
    void ClearLocalNotifications();
}

public class PushNotification {
    public IPushImpl pushImpl = new LocalNotificationsLog();

    public void Register(string appId, string senderId) {
        Debug.Log("PushNotification: register app " + appId + " sender " + senderId + " (no push service here)");
    }

    class LocalNotificationsLog : IPushImpl {
        readonly List<int> scheduled = new List<int>();
        int lastId;

        public int ScheduleLocalNotification(string body, int deltaSeconds, string userInfo) {
            lastId++;
            scheduled.Add(lastId);
            Debug.Log("PushNotification: local notification " + lastId + " in " + deltaSeconds + " s: \"" + body + "\" " + userInfo);
            return lastId;
        }

        public void ClearLocalNotifications() {
            Debug.Log("PushNotification: clear " + scheduled.Count + " local notifications");
            scheduled.Clear();
        }
    }
}
