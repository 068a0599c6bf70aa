// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls.ListView with its cells and template selector.
// The item views built from ItemTemplate are the list's children in the element tree; the text device taps and
// refreshes the list through SendItemTapped and SendRefresh.
using System.Collections;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public abstract class Cell : Element
{
}

[ContentProperty(nameof(View))]
public class ViewCell : Cell
{
	public View View
	{
		get => Get<View>();
		set
		{
			this.SwapChild(View, value);
			Set(value);
		}
	}
}

public abstract class DataTemplateSelector : DataTemplate
{
	public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

	protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
}

public enum ListViewSelectionMode
{
	None,
	Single,
}

public enum SeparatorVisibility
{
	Default,
	None,
}

public class ItemTappedEventArgs : EventArgs
{
	public ItemTappedEventArgs(object group, object item, int itemIndex)
	{
		Group = group;
		Item = item;
		ItemIndex = itemIndex;
	}

	public object Group { get; }
	public object Item { get; }
	public int ItemIndex { get; }
}

public class SelectedItemChangedEventArgs : EventArgs
{
	public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
	{
		SelectedItem = selectedItem;
		SelectedItemIndex = selectedItemIndex;
	}

	public object SelectedItem { get; }
	public int SelectedItemIndex { get; }
}

public class ListView : View
{
	readonly List<View> itemViews = new();
	readonly SourceWatcher watcher;

	public ListView()
	{
		watcher = new SourceWatcher(BuildItems);
	}

	public IEnumerable ItemsSource
	{
		get => Get<IEnumerable>();
		set
		{
			if (ReferenceEquals(ItemsSource, value))
				return;
			Set(value);
			watcher.Watch(value);
			BuildItems();
		}
	}

	public DataTemplate ItemTemplate
	{
		get => Get<DataTemplate>();
		set
		{
			if (ReferenceEquals(ItemTemplate, value))
				return;
			Set(value);
			BuildItems();
		}
	}

	/// <summary>A change raises ItemSelected.</summary>
	public object SelectedItem
	{
		get => Get<object>();
		set
		{
			if (Equals(SelectedItem, value))
				return;
			Set(value);
			ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, IndexOf(value)));
		}
	}

	public ListViewSelectionMode SelectionMode { get => Get(ListViewSelectionMode.Single); set => Set(value); }
	public bool HasUnevenRows { get => Get<bool>(); set => Set(value); }
	public bool IsPullToRefreshEnabled { get => Get<bool>(); set => Set(value); }
	public bool IsRefreshing { get => Get<bool>(); set => Set(value); }
	public ICommand RefreshCommand { get => Get<ICommand>(); set => Set(value); }
	public SeparatorVisibility SeparatorVisibility { get => Get<SeparatorVisibility>(); set => Set(value); }
	public ScrollBarVisibility VerticalScrollBarVisibility { get => Get<ScrollBarVisibility>(); set => Set(value); }

	/// <summary>The views built for the items, in order (also the list's children in the element tree).</summary>
	internal IReadOnlyList<View> ItemViews => itemViews;

	public event EventHandler<ItemTappedEventArgs> ItemTapped;
	public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
	public event EventHandler Refreshing;

	/// <summary>The device taps the index-th item: it is selected (unless SelectionMode is None), then ItemTapped.</summary>
	internal void SendItemTapped(int index)
	{
		var item = (ItemsSource ?? Array.Empty<object>()).Cast<object>().ElementAt(index);
		if (SelectionMode != ListViewSelectionMode.None)
			SelectedItem = item;
		// Group is always null here, as this stub has no grouping; in MAUI a grouped list passes
		// the item's group.
		ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
	}

	/// <summary>The device pulls to refresh: IsRefreshing, RefreshCommand and Refreshing (when pull-to-refresh is on).</summary>
	internal void SendRefresh()
	{
		if (!IsPullToRefreshEnabled)
			return;
		IsRefreshing = true;
		if (RefreshCommand?.CanExecute(null) == true)
			RefreshCommand.Execute(null);
		Refreshing?.Invoke(this, EventArgs.Empty);
	}

	int IndexOf(object item)
	{
		if (item == null || ItemsSource == null)
			return -1;
		var i = 0;
		foreach (var x in ItemsSource)
		{
			if (Equals(x, item))
				return i;
			i++;
		}
		return -1;
	}

	void BuildItems()
	{
		foreach (var view in itemViews)
			RemoveChild(view);
		itemViews.Clear();
		itemViews.AddRange(ItemTemplates.CreateViews(ItemsSource, ItemTemplate, this));
		foreach (var view in itemViews)
			AddChild(view);
	}
}
