/*
 * Schedules a device-local notification through Plugin.LocalNotification, keyed by the route's id.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Plugin.LocalNotification;

namespace ValleBex.Helpers
{
    public static class ReminderHelper
    {
        public static void SetReminder(string title, string description,int routeId, DateTime time)
        {
            // The route id doubles as the notification id, so two reminders set for one route
            // share an id.
            LocalNotificationCenter.Current.Show(new NotificationRequest
            {
                NotificationId = routeId,
                Title = title,
                Description = description,
                Schedule = new NotificationRequestSchedule { NotifyTime = time }
            });
        }
    }

}
