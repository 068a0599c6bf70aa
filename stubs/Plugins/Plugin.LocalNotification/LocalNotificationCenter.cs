// Stand-in of Plugin.LocalNotification (not served here): a notification goes to the phone's list (Phone.Notifications)
// in place of a pending one with the same id, and is printed with its time; the text device shows it when that time comes.
using Microsoft.Maui.TextDevice;

namespace Plugin.LocalNotification;

public class NotificationRequestSchedule
{
	/// <summary>When to show it; none: at once.</summary>
	public DateTime? NotifyTime { get; set; }
}

public class NotificationRequest
{
	public int NotificationId { get; set; }
	public string Title { get; set; }
	public string Description { get; set; }
	public NotificationRequestSchedule Schedule { get; set; } = new();
}

public interface INotificationService
{
	Task<bool> Show(NotificationRequest request);
}

public static class LocalNotificationCenter
{
	public static INotificationService Current { get; } = new PhoneNotifications();

	sealed class PhoneNotifications : INotificationService
	{
		public Task<bool> Show(NotificationRequest request)
		{
			var at = request.Schedule?.NotifyTime ?? Phone.Now;
			var text = $"{request.Title}: {request.Description}";
			lock (Phone.Notifications)
			{
				Phone.Notifications.RemoveAll(n => n.Id == request.NotificationId);
				Phone.Notifications.Add((request.NotificationId, at, text));
			}
			Phone.Print($"* notification {request.NotificationId} scheduled for {at:yyyy-MM-dd HH:mm}: {text}");
			return Task.FromResult(true);
		}
	}
}
