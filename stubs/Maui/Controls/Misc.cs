// Stand-in of .NET MAUI (not served here): the rest of Microsoft.Maui.Controls that the app uses: ImageSource,
// Brush, Command, RoutingEffect and the animations (nothing is drawn: they reach their end at once), and the
// child lists that keep the element tree.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>A list whose items are children of its owner in the element tree, in the list's order.</summary>
internal sealed class ElementCollection<T> : Collection<T>
{
	readonly Element owner;

	public ElementCollection(Element owner) { this.owner = owner; }

	protected override void InsertItem(int index, T item)
	{
		var at = index < Count ? IndexInOwner(this[index] as Element) : -1;
		base.InsertItem(index, item);
		if (at < 0)
			owner.AddChild(item as Element);
		else
			owner.InsertChild(at, item as Element);
	}

	protected override void RemoveItem(int index)
	{
		var item = this[index];
		base.RemoveItem(index);
		owner.RemoveChild(item as Element);
	}

	protected override void SetItem(int index, T item)
	{
		RemoveItem(index);
		InsertItem(index, item);
	}

	protected override void ClearItems()
	{
		var items = this.ToList();
		base.ClearItems();
		foreach (var item in items)
			owner.RemoveChild(item as Element);
	}

	int IndexInOwner(Element child)
	{
		for (var i = 0; i < owner.Children.Count; i++)
			if (ReferenceEquals(owner.Children[i], child))
				return i;
		return -1;
	}
}

internal static class Tree
{
	/// <summary>Replaces one child (a Content) by another.</summary>
	public static void SwapChild(this Element owner, Element old, Element value)
	{
		if (ReferenceEquals(old, value))
			return;
		owner.RemoveChild(old);
		owner.AddChild(value);
	}
}

public abstract class ImageSource : Element
{
	public static ImageSource FromFile(string file) => new FileImageSource { File = file };

	public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

	public static implicit operator ImageSource(string source) => FromFile(source);
}

public sealed class FileImageSource : ImageSource
{
	public string File { get => Get<string>(); set => Set(value); }
}

public sealed class StreamImageSource : ImageSource
{
	public Func<CancellationToken, Task<Stream>> Stream { get => Get<Func<CancellationToken, Task<Stream>>>(); set => Set(value); }
}

public abstract class Brush : Element
{
	public static implicit operator Brush(Color color) => new SolidColorBrush(color);
}

public class SolidColorBrush : Brush
{
	public SolidColorBrush(Color color) { Color = color; }

	public Color Color { get => Get<Color>(); set => Set(value); }
}

public class Command : ICommand
{
	readonly Action execute;

	public Command(Action execute) { this.execute = execute; }

	public event EventHandler CanExecuteChanged;

	public bool CanExecute(object parameter) => true;

	public void Execute(object parameter) => execute();
}

/// <summary>A platform effect looked up by id; no platform registers effects here, so the id is only kept.</summary>
public class RoutingEffect
{
	protected RoutingEffect(string effectId) { EffectId = effectId; }

	internal string EffectId { get; }
}

/// <summary>An animation of a value, with child animations. Nothing is drawn: Commit sets every end value at once
/// and finishes; a repeating animation does not run again.</summary>
public class Animation
{
	readonly Action<double> callback;
	readonly double end;
	readonly Action finished;
	readonly List<(double FinishAt, Animation Animation)> children = new();

	public Animation() { }

	public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
	{
		this.callback = callback;
		this.end = end;
		this.finished = finished;
	}

	public void Add(double beginAt, double finishAt, Animation animation) => children.Add((finishAt, animation));

	public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
		Action<double, bool> finished = null, Func<bool> repeat = null)
	{
		Finish();
		finished?.Invoke(1, false);
	}

	void Finish()
	{
		callback?.Invoke(end);
		foreach (var (_, child) in children.OrderBy(c => c.FinishAt))
			child.Finish();
		finished?.Invoke();
	}
}

public static class ViewExtensions
{
	/// <summary>Turns the view to the angle at once; false: not cancelled.</summary>
	public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
	{
		view.Rotation = rotation;
		return Task.FromResult(false);
	}
}

public static class AnimationExtensions
{
	/// <summary>Animations end as they start, so none is running: false.</summary>
	public static bool AbortAnimation(this IAnimatable self, string handle) => false;
}
