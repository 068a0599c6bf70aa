// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.INavigation. A page's navigation is the
// NavigationPage it is in (a view's, that of the page it is on); modal pages are the application's.
// Everything happens at once: the returned tasks are complete.
namespace Microsoft.Maui.Controls;

public interface INavigation
{
	IReadOnlyList<Page> NavigationStack { get; }
	IReadOnlyList<Page> ModalStack { get; }
	Task PushAsync(Page page);
	Task PushAsync(Page page, bool animated);
	Task<Page> PopAsync();
	Task<Page> PopAsync(bool animated);
	Task PopToRootAsync();
	Task PushModalAsync(Page page);
	Task PushModalAsync(Page page, bool animated);
	Task<Page> PopModalAsync();
	Task<Page> PopModalAsync(bool animated);
	void RemovePage(Page page);
}

/// <summary>The navigation of an element, found when it is used: the nearest NavigationPage up the tree, and the
/// application's modal stack. An element that is in no NavigationPage yet has an empty stack and removes nothing.</summary>
internal sealed class NavigationProxy : INavigation
{
	readonly Element owner;

	public NavigationProxy(Element owner) { this.owner = owner; }

	NavigationPage Host
	{
		get
		{
			for (var e = owner; e != null; e = e.Parent)
				if (e is NavigationPage page)
					return page;
			return null;
		}
	}

	NavigationPage RequiredHost(string operation)
		=> Host ?? throw new InvalidOperationException($"{operation} is not supported globally on Android, please use a NavigationPage.");

	static Application App => Application.Current ?? throw new InvalidOperationException("There is no application.");

	public IReadOnlyList<Page> NavigationStack => Host?.Stack.ToArray() ?? Array.Empty<Page>();

	public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? Array.Empty<Page>();

	public Task PushAsync(Page page) => PushAsync(page, true);

	public Task PushAsync(Page page, bool animated)
	{
		RequiredHost("PushAsync").Push(page);
		return Task.CompletedTask;
	}

	public Task<Page> PopAsync() => PopAsync(true);

	public Task<Page> PopAsync(bool animated) => Task.FromResult(RequiredHost("PopAsync").Pop());

	public Task PopToRootAsync()
	{
		RequiredHost("PopToRootAsync").PopToRoot();
		return Task.CompletedTask;
	}

	public Task PushModalAsync(Page page) => PushModalAsync(page, true);

	public Task PushModalAsync(Page page, bool animated)
	{
		App.PushModal(page);
		return Task.CompletedTask;
	}

	public Task<Page> PopModalAsync() => PopModalAsync(true);

	public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());

	public void RemovePage(Page page) => Host?.Remove(page);
}
