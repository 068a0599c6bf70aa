// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.Application (Current, Resources, MainPage and
// the modal pages over it), MessagingCenter and Device. The text device starts the app with SendStart and shows
// CurrentPage.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Controls;

public class Application : Element
{
	readonly List<Page> modals = new();

	public Application()
	{
		Current = this;
	}

	public static Application Current { get; set; }

	public ResourceDictionary Resources { get => Get<ResourceDictionary>() ?? (Resources = new()); set => Set(value); }

	public AppTheme UserAppTheme { get => Get<AppTheme>(); set => Set(value); }

	/// <summary>The page under the modal ones; a new one replaces the shown one.</summary>
	public Page MainPage
	{
		get => Get<Page>();
		set
		{
			var old = MainPage;
			if (ReferenceEquals(old, value))
				return;
			this.SwapChild(old, value);
			Set(value);
			if (old?.HasAppeared == true)
			{
				old.SendDisappearing();
				value?.SendAppearing();
			}
		}
	}

	protected virtual void OnStart() { }

	/// <summary>The device starts the app: OnStart, then the main page appears.</summary>
	internal void SendStart()
	{
		OnStart();
		MainPage?.SendAppearing();
	}

	internal IReadOnlyList<Page> ModalStack => modals.ToArray();

	internal Page TopModal => modals.LastOrDefault();

	/// <summary>The page the user sees: the top modal page, else MainPage, and inside a NavigationPage its current page.</summary>
	internal Page CurrentPage
	{
		get
		{
			var page = TopModal ?? MainPage;
			while (page?.ChildPage != null)
				page = page.ChildPage;
			return page;
		}
	}

	/// <summary>The page goes over the shown one, which disappears.</summary>
	internal void PushModal(Page page)
	{
		var previous = TopModal ?? MainPage;
		modals.Add(page);
		AddChild(page);
		if (previous?.HasAppeared == true)
		{
			previous.SendDisappearing();
			page.SendAppearing();
		}
	}

	/// <summary>The top modal page goes and the page below appears again.</summary>
	internal Page PopModal()
	{
		if (modals.Count == 0)
			throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
		var page = modals[^1];
		modals.RemoveAt(modals.Count - 1);
		RemoveChild(page);
		if (page.HasAppeared)
		{
			page.SendDisappearing();
			(TopModal ?? MainPage)?.SendAppearing();
		}
		return page;
	}
}

/// <summary>Messages by sender type, argument type and text; Send calls the subscribers at once.</summary>
public static class MessagingCenter
{
	sealed record Subscription(object Subscriber, string Message, Type Sender, Type Args, Action<object, object> Callback, object Source);

	static readonly List<Subscription> subscriptions = new();

	static MessagingCenter() => Phone.Restarting += subscriptions.Clear;

	public static void Send<TSender>(TSender sender, string message) where TSender : class
		=> Deliver(sender, message, typeof(TSender), null, null);

	public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
		=> Deliver(sender, message, typeof(TSender), typeof(TArgs), args);

	public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
		=> Add(new Subscription(subscriber, message, typeof(TSender), null, (s, _) => callback((TSender)s), source));

	public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
		=> Add(new Subscription(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) => callback((TSender)s, (TArgs)a), source));

	public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
		=> Remove(subscriber, message, typeof(TSender), null);

	public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
		=> Remove(subscriber, message, typeof(TSender), typeof(TArgs));

	static void Add(Subscription subscription)
	{
		lock (subscriptions)
			subscriptions.Add(subscription);
	}

	static void Remove(object subscriber, string message, Type sender, Type args)
	{
		lock (subscriptions)
			subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber) && s.Message == message && s.Sender == sender && s.Args == args);
	}

	static void Deliver(object sender, string message, Type senderType, Type argsType, object args)
	{
		List<Subscription> matching;
		lock (subscriptions)
			matching = subscriptions.Where(s => s.Message == message && s.Sender == senderType && s.Args == argsType
				&& (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
		foreach (var s in matching)
		{
			bool still;
			lock (subscriptions)
				still = subscriptions.Contains(s);
			if (still)
				s.Callback(sender, args);
		}
	}
}

public static class Device
{
	/// <summary>Posts the action to the UI thread.</summary>
	public static void BeginInvokeOnMainThread(Action action) => Phone.Post(action);
}
