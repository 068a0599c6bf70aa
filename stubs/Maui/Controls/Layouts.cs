// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls' layouts and single-content views (StackLayout,
// Grid, AbsoluteLayout, BindableLayout, ContentView with its ControlTemplate, ScrollView, Border, Frame). Every
// child is a child in the element tree, in order, so it takes the BindingContext.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Children))]
public abstract class Layout : View
{
	SourceWatcher itemsWatcher;

	protected Layout()
	{
		Children = new ElementCollection<View>(this);
	}

	public new IList<View> Children { get; }
	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

	internal override void OnAttachedChanged(BindableProperty property, object value)
	{
		base.OnAttachedChanged(property, value);
		if (property == BindableLayout.ItemsSourceProperty || property == BindableLayout.ItemTemplateProperty)
			BuildItems();
	}

	/// <summary>BindableLayout: one child per item of ItemsSource, rebuilt when the source or its collection changes.</summary>
	void BuildItems()
	{
		var source = BindableLayout.GetItemsSource(this);
		(itemsWatcher ??= new SourceWatcher(BuildItems)).Watch(source);
		// Every change of the source, even one added item, drops all children and builds every
		// item's view again, so views of unchanged items become new objects; MAUI updates only the
		// views of the items that changed.
		Children.Clear();
		foreach (var view in ItemTemplates.CreateViews(source, BindableLayout.GetItemTemplate(this), this))
			Children.Add(view);
	}
}

public enum StackOrientation
{
	Vertical,
	Horizontal,
}

public abstract class StackBase : Layout
{
	public double Spacing { get => Get<double>(); set => Set(value); }
}

public class StackLayout : StackBase
{
	public StackOrientation Orientation { get => Get<StackOrientation>(); set => Set(value); }
}

public class VerticalStackLayout : StackBase
{
}

public sealed class RowDefinition : BindableObject
{
	public RowDefinition() { }
	public RowDefinition(GridLength height) { Height = height; }

	public GridLength Height { get => Get(GridLength.Star); set => Set(value); }
}

public sealed class ColumnDefinition : BindableObject
{
	public ColumnDefinition() { }
	public ColumnDefinition(GridLength width) { Width = width; }

	public GridLength Width { get => Get(GridLength.Star); set => Set(value); }
}

public sealed class RowDefinitionCollection : Collection<RowDefinition>
{
	public RowDefinitionCollection() { }
	public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions.ToList()) { }
}

public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
{
	public ColumnDefinitionCollection() { }
	public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions.ToList()) { }
}

public class Grid : Layout
{
	public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
	public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
	public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
	public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

	public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
	public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
	public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
	public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
	public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
	public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
	public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
	public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

	public RowDefinitionCollection RowDefinitions { get => Get<RowDefinitionCollection>() ?? (RowDefinitions = new()); set => Set(value); }
	public ColumnDefinitionCollection ColumnDefinitions { get => Get<ColumnDefinitionCollection>() ?? (ColumnDefinitions = new()); set => Set(value); }
	public double RowSpacing { get => Get<double>(); set => Set(value); }
	public double ColumnSpacing { get => Get<double>(); set => Set(value); }
}

public class AbsoluteLayout : Layout
{
	public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));
	public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

	public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
	public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
}

/// <summary>Fills a layout with one child per item (BindableLayout.ItemsSource and ItemTemplate on the layout).</summary>
public static class BindableLayout
{
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout));
	public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout));

	public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
	public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
	public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
	public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
}

/// <summary>Builds the views of a list's items from a template (ListView and BindableLayout).</summary>
internal static class ItemTemplates
{
	/// <summary>One view per item: a DataTemplateSelector picks the template per item, a ViewCell gives its View; BindingContext = the item.</summary>
	public static List<View> CreateViews(IEnumerable source, DataTemplate template, BindableObject container)
	{
		var views = new List<View>();
		if (source == null || template == null)
			return views;
		foreach (var item in source.Cast<object>().ToList())
		{
			var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : template;
			var content = chosen?.CreateContent();
			if (content is ViewCell cell)
			{
				content = cell.View;
				cell.View = null;
			}
			if (content is View view)
			{
				view.BindingContext = item;
				views.Add(view);
			}
		}
		return views;
	}
}

/// <summary>Follows the collection changes of an items source.</summary>
internal sealed class SourceWatcher
{
	readonly Action changed;
	INotifyCollectionChanged observed;

	public SourceWatcher(Action changed) { this.changed = changed; }

	public void Watch(object source)
	{
		if (ReferenceEquals(observed, source))
			return;
		if (observed != null)
			observed.CollectionChanged -= OnChanged;
		observed = source as INotifyCollectionChanged;
		if (observed != null)
			observed.CollectionChanged += OnChanged;
	}

	void OnChanged(object sender, NotifyCollectionChangedEventArgs e) => changed();
}

/// <summary>ContentView and ContentPage: the content, wrapped in a copy of the ControlTemplate when there is one
/// (the content then goes into the template's ContentPresenter).</summary>
internal sealed class TemplatedContent
{
	readonly Element owner;
	View content;
	Element root;
	ContentPresenter presenter;

	public TemplatedContent(Element owner) { this.owner = owner; }

	public void SetContent(View value)
	{
		if (presenter != null)
			presenter.Content = value;
		else if (root == null)
			owner.SwapChild(content, value);
		content = value;
	}

	/// <summary>Builds a copy of the template around the content; true when there is one.</summary>
	public bool SetTemplate(ControlTemplate template)
	{
		if (presenter != null)
			presenter.Content = null;
		owner.RemoveChild(root ?? content);
		root = template?.CreateContent() as Element;
		presenter = root == null ? null : FindPresenter(root);
		owner.AddChild(root ?? content);
		if (presenter != null)
			presenter.Content = content;
		return root != null;
	}

	/// <summary>A named part of the template's copy.</summary>
	public object GetChild(string name) => root?.NameScope?.GetValueOrDefault(name);

	static ContentPresenter FindPresenter(Element element)
	{
		if (element is ContentPresenter p)
			return p;
		foreach (var child in element.Children)
			if (FindPresenter(child) is ContentPresenter found)
				return found;
		return null;
	}
}

public class TemplatedView : View
{
	public TemplatedView()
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

	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }

	protected virtual void OnApplyTemplate() { }
}

[ContentProperty(nameof(Content))]
public class ContentView : TemplatedView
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

/// <summary>Where a ControlTemplate shows the content of the page or view that uses it.</summary>
[ContentProperty(nameof(Content))]
public class ContentPresenter : View
{
	public View Content
	{
		get => Get<View>();
		set
		{
			this.SwapChild(Content, value);
			Set(value);
		}
	}
}

[ContentProperty(nameof(Content))]
public class ScrollView : View
{
	public View Content
	{
		get => Get<View>();
		set
		{
			this.SwapChild(Content, value);
			Set(value);
		}
	}

	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
}

[ContentProperty(nameof(Content))]
public class Border : View
{
	public View Content
	{
		get => Get<View>();
		set
		{
			this.SwapChild(Content, value);
			Set(value);
		}
	}

	public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
	public Brush Stroke { get => Get<Brush>(); set => Set(value); }
	public double StrokeThickness { get => Get(1.0); set => Set(value); }
	public Shape StrokeShape { get => Get<Shape>(); set => Set(value); }
}

public class Frame : ContentView
{
	public Color BorderColor { get => Get<Color>(); set => Set(value); }
	public float CornerRadius { get => Get(-1f); set => Set(value); }
	public bool HasShadow { get => Get(true); set => Set(value); }
}
