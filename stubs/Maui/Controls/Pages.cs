// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls' pages (Page, ContentPage with its
// ControlTemplate, NavigationPage, Shell). Dialogs go to the phone's user (Phone.Ask); the text device shows and
// leaves pages through SendAppearing, SendDisappearing and SendBackButtonPressed.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.TextDevice;

namespace Microsoft.Maui.Controls;

public interface IConfigPlatform
{
}

public interface IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
{
	TElement Element { get; }
}

public class Page : VisualElement
{
	public string Title { get => Get<string>(); set => Set(value); }
	public bool IsBusy { get => Get<bool>(); set => Set(value); }

	/// <summary>An alert with one button; done when the user closes it.</summary>
	public Task DisplayAlert(string title, string message, string cancel)
		=> Phone.Ask("alert", DialogText(title, message), cancel);

	/// <summary>An alert with two buttons: true when the user chooses accept.</summary>
	public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		=> await Phone.Ask("alert", DialogText(title, message), accept, cancel) == accept;

	/// <summary>The text of the button the user chooses (destruction, buttons, cancel).</summary>
	public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
	{
		var options = new List<string>();
		if (destruction != null)
			options.Add(destruction);
		options.AddRange(buttons ?? Array.Empty<string>());
		if (cancel != null)
			options.Add(cancel);
		return Phone.Ask("actionsheet", title, options.ToArray());
	}

	/// <summary>The text the user enters.</summary>
	public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
		string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
		=> Phone.Ask("prompt", DialogText(title, message), accept, cancel);

	static string DialogText(string title, string message)
		=> string.Join("\n", new[] { title, message }.Where(s => !string.IsNullOrWhiteSpace(s)));

	protected virtual void OnAppearing() { }

	protected virtual void OnDisappearing() { }

	/// <summary>True when the page handles the back button itself.</summary>
	protected virtual bool OnBackButtonPressed() => false;

	/// <summary>
	/// Here each call gives a new configuration that holds only the page. MAUI keeps one
	/// configuration per platform in a registry and returns it again.
	/// </summary>
	public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformConfiguration<T>(this);

	sealed class PlatformConfiguration<T> : IPlatformElementConfiguration<T, Page> where T : IConfigPlatform
	{
		public PlatformConfiguration(Page element) { Element = element; }
		public Page Element { get; }
	}

	/// <summary>Whether the page is shown (appeared and not disappeared since).</summary>
	internal bool HasAppeared { get; private set; }

	/// <summary>The page shown inside this one (a NavigationPage's current page).</summary>
	internal virtual Page ChildPage => null;

	/// <summary>The page comes into view: OnAppearing (once until it disappears), then the page shown inside it.</summary>
	internal void SendAppearing()
	{
		if (HasAppeared)
			return;
		HasAppeared = true;
		SendLoaded(this, true);
		OnAppearing();
		ChildPage?.SendAppearing();
	}

	/// <summary>The page goes out of view: the page shown inside it, then OnDisappearing.</summary>
	internal void SendDisappearing()
	{
		if (!HasAppeared)
			return;
		HasAppeared = false;
		ChildPage?.SendDisappearing();
		OnDisappearing();
		SendLoaded(this, false);
	}

	/// <summary>Loaded or Unloaded for the element and the elements in it, up to the pages inside it, which load with
	/// their own appearing.</summary>
	static void SendLoaded(Element element, bool loaded)
	{
		(element as VisualElement)?.SendLoaded(loaded);
		foreach (var child in element.Children.ToList())
			if (child is not Page)
				SendLoaded(child, loaded);
	}

	/// <summary>The hardware back button on this page: OnBackButtonPressed; when that is false, the page is popped as
	/// Android's back does (the top modal page from the modal stack, else a page from its NavigationPage when there is
	/// one below). True when the press was handled or popped a page; false when nothing happened (the app would close).</summary>
	internal bool SendBackButtonPressed()
	{
		if (OnBackButtonPressed())
			return true;
		var app = Application.Current;
		if (app != null && app.TopModal == this)
		{
			app.PopModal();
			return true;
		}
		if (Parent is NavigationPage nav && nav.CurrentPage == this && nav.Stack.Count > 1)
		{
			nav.Pop();
			return true;
		}
		return false;
	}
}

public class TemplatedPage : Page
{
	public TemplatedPage()
	{
		Templated = new TemplatedContent(this);
	}

	internal TemplatedContent Templated { get; }

	public ControlTemplate ControlTemplate
	{
		get => Get<ControlTemplate>();
		set
		{
			Set(value);
			if (Templated.SetTemplate(value))
				OnApplyTemplate();
		}
	}

	protected virtual void OnApplyTemplate() { }

	protected object GetTemplateChild(string name) => Templated.GetChild(name);
}

[ContentProperty(nameof(Content))]
public class ContentPage : TemplatedPage
{
	public View Content
	{
		get => Get<View>();
		set
		{
			Set(value);
			Templated.SetContent(value);
		}
	}
}

/// <summary>A stack of pages; the top one is shown. Its pages are its children in the element tree.</summary>
public class NavigationPage : Page
{
	public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
	public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
	public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage));

	public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
	public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
	public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

	readonly List<Page> stack = new();

	public NavigationPage(Page root)
	{
		Push(root);
	}

	public Brush BarBackground { get => Get<Brush>(); set => Set(value); }
	public Color BarTextColor { get => Get<Color>(); set => Set(value); }

	public Page CurrentPage => stack.LastOrDefault();

	internal override Page ChildPage => CurrentPage;

	/// <summary>Back goes to the current page (which may pop itself).</summary>
	protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() ?? false;

	internal IReadOnlyList<Page> Stack => stack;

	/// <summary>The old top disappears and the new one appears (when this page is shown).</summary>
	internal void Push(Page page)
	{
		if (page.Parent != null)
			throw new InvalidOperationException("Page must not already have a parent.");
		var previous = CurrentPage;
		stack.Add(page);
		AddChild(page);
		if (HasAppeared)
		{
			previous?.SendDisappearing();
			page.SendAppearing();
		}
	}

	/// <summary>The top page goes (not the root) and the one below appears again.</summary>
	internal Page Pop()
	{
		if (stack.Count <= 1)
			return null;
		var page = stack[^1];
		stack.RemoveAt(stack.Count - 1);
		RemoveChild(page);
		if (HasAppeared)
		{
			page.SendDisappearing();
			CurrentPage.SendAppearing();
		}
		return page;
	}

	internal void PopToRoot()
	{
		if (stack.Count <= 1)
			return;
		var top = stack[^1];
		foreach (var page in stack.Skip(1).ToList())
		{
			stack.Remove(page);
			RemoveChild(page);
		}
		if (HasAppeared)
		{
			top.SendDisappearing();
			CurrentPage.SendAppearing();
		}
	}

	internal void Remove(Page page)
	{
		if (!stack.Contains(page))
			throw new ArgumentException("Page to remove must be contained on this Navigation Page");
		if (page == CurrentPage)
		{
			if (stack.Count == 1)
				throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
			Pop();
			return;
		}
		stack.Remove(page);
		RemoveChild(page);
	}
}

[ContentProperty(nameof(Items))]
public class Shell : Page
{
	public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
	public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Shell));

	public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
	public static void SetBackgroundColor(BindableObject element, Color value) => element.SetValue(BackgroundColorProperty, value);

	public Shell()
	{
		Items = new ElementCollection<ShellContent>(this);
	}

	/// <summary>
	/// Here Items holds ShellContent directly. In MAUI, Shell.Items is a list of ShellItem, and a
	/// ShellContent added there is wrapped into one.
	/// </summary>
	public IList<ShellContent> Items { get; }
	public FlyoutBehavior FlyoutBehavior { get => Get(FlyoutBehavior.Flyout); set => Set(value); }
}

public class ShellContent : Element
{
	public string Title { get => Get<string>(); set => Set(value); }
	public string Route { get => Get<string>(); set => Set(value); }
	public DataTemplate ContentTemplate { get => Get<DataTemplate>(); set => Set(value); }
}
