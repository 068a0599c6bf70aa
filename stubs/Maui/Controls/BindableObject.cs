// Stand-in of .NET MAUI (not served here): the core of Microsoft.Maui.Controls. Properties, bindings and
// the element tree that the app's pages, the XAML loader and the text device are built on.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
	public ContentPropertyAttribute(string name) { Name = name; }
	public string Name { get; }
}

public sealed class BindableProperty
{
	BindableProperty(string name, Type returnType, Type declaringType, object defaultValue)
	{
		PropertyName = name;
		ReturnType = returnType;
		DeclaringType = declaringType;
		DefaultValue = defaultValue;
	}

	public string PropertyName { get; }
	public Type ReturnType { get; }
	public Type DeclaringType { get; }
	public object DefaultValue { get; }

	/// <summary>
	/// No argument is checked here, and the binding mode, validation and change callbacks that
	/// MAUI's Create takes are absent; MAUI throws ArgumentNullException for a null property name.
	/// </summary>
	public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
		=> new BindableProperty(propertyName, returnType, declaringType, defaultValue);

	public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
		=> new BindableProperty(propertyName, returnType, declaringType, defaultValue);
}

public abstract class BindingBase
{
}

/// <summary>
/// Only Path and Source exist, with no Mode, Converter or StringFormat as in MAUI, so whether a
/// binding writes back is decided by the target's IsTwoWay instead.
/// </summary>
public sealed class Binding : BindingBase
{
	public Binding() { }
	public Binding(string path) { Path = path; }
	public string Path { get; set; } = ".";
	public object Source { get; set; }
}

/// <summary>Values by name, PropertyChanged, an inherited BindingContext and bindings that follow their source.</summary>
public abstract class BindableObject : INotifyPropertyChanged
{
	readonly Dictionary<string, object> values = new();
	readonly Dictionary<BindableProperty, object> attached = new();
	readonly Dictionary<string, BindingExpression> bindings = new();
	object bindingContext;
	bool bindingContextSet;

	/// <summary>
	/// MAUI's BindableObject also raises PropertyChanging before a value changes; this stub has no
	/// such event.
	/// </summary>
	public event PropertyChangedEventHandler PropertyChanged;
	public event EventHandler BindingContextChanged;

	protected T Get<T>(T defaultValue = default, [CallerMemberName] string name = null)
		=> values.TryGetValue(name, out var v) ? (T)v : defaultValue;

	protected void Set<T>(T value, [CallerMemberName] string name = null)
	{
		if (values.TryGetValue(name, out var old) && Equals(old, value))
			return;
		values[name] = value;
		OnPropertyChanged(name);
	}

	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		if (propertyName != null && bindings.TryGetValue(propertyName, out var b))
			b.TargetChanged();
	}

	public object GetValue(BindableProperty property)
	{
		var clr = ClrProperty(property);
		if (clr != null)
			return clr.GetValue(this);
		return attached.TryGetValue(property, out var v) ? v : property.DefaultValue;
	}

	public void SetValue(BindableProperty property, object value)
	{
		var clr = ClrProperty(property);
		if (clr != null)
		{
			clr.SetValue(this, ValueConverter.Convert(value, clr.PropertyType));
			return;
		}
		if (attached.TryGetValue(property, out var old) && Equals(old, value))
			return;
		attached[property] = value;
		OnPropertyChanged(property.PropertyName);
		OnAttachedChanged(property, value);
	}

	/// <summary>An attached property (Grid.Row, BindableLayout.ItemsSource, ...) changed on this object.</summary>
	internal virtual void OnAttachedChanged(BindableProperty property, object value)
	{
		(this as Element)?.Parent?.OnChildAttachedChanged(this, property);
	}

	PropertyInfo ClrProperty(BindableProperty property)
	{
		if (!property.DeclaringType.IsInstanceOfType(this))
			return null;
		var p = GetType().GetProperty(property.PropertyName, BindingFlags.Public | BindingFlags.Instance);
		return p != null && p.CanWrite ? p : null;
	}

	public object BindingContext
	{
		get => bindingContextSet ? bindingContext : InheritedBindingContext;
		set
		{
			bindingContextSet = true;
			if (ReferenceEquals(bindingContext, value))
				return;
			bindingContext = value;
			BindingContextHasChanged();
		}
	}

	/// <summary>The context a child takes when none is set on it: its parent's.</summary>
	internal virtual object InheritedBindingContext => null;

	internal bool HasOwnBindingContext => bindingContextSet;

	internal void BindingContextHasChanged()
	{
		foreach (var b in bindings.Values.ToList())
			b.Apply();
		OnBindingContextChanged();
		BindingContextChanged?.Invoke(this, EventArgs.Empty);
		OnPropertyChanged(nameof(BindingContext));
	}

	protected virtual void OnBindingContextChanged()
	{
	}

	public void SetBinding(BindableProperty targetProperty, BindingBase binding)
	{
		if (ClrProperty(targetProperty) is PropertyInfo clr)
			SetBinding(clr.Name, binding);
		else
			AddBinding(targetProperty.PropertyName, new BindingExpression(this, (Binding)binding, null, targetProperty));
	}

	/// <summary>Binds the public CLR property of that name (the XAML loader's way in).</summary>
	internal void SetBinding(string propertyName, BindingBase binding)
	{
		var clr = GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance)
			?? throw new InvalidOperationException($"{GetType().Name} has no property {propertyName}");
		AddBinding(propertyName, new BindingExpression(this, (Binding)binding, clr, null));
	}

	void AddBinding(string key, BindingExpression expression)
	{
		if (bindings.TryGetValue(key, out var old))
			old.Detach();
		bindings[key] = expression;
		expression.Apply();
	}

	/// <summary>Whether a binding on this property writes back to its source (Entry.Text, CheckBox.IsChecked, ...).</summary>
	internal virtual bool IsTwoWay(string propertyName) => false;

	sealed class BindingExpression
	{
		readonly BindableObject target;
		readonly Binding binding;
		readonly PropertyInfo clr;
		readonly BindableProperty attachedProperty;
		INotifyPropertyChanged observed;
		object source;
		bool updating;

		public BindingExpression(BindableObject target, Binding binding, PropertyInfo clr, BindableProperty attachedProperty)
		{
			this.target = target;
			this.binding = binding;
			this.clr = clr;
			this.attachedProperty = attachedProperty;
			initial = clr?.GetValue(target);
		}

		readonly object initial;

		string Path => string.IsNullOrEmpty(binding.Path) ? "." : binding.Path;

		/// <summary>
		/// Only the object that owns the path's last member is watched, so with "A.B" a new A is
		/// not noticed, whereas MAUI listens for changes at every step of the path.
		/// </summary>
		public void Apply()
		{
			Detach();
			source = binding.Source ?? target.BindingContext;
			var value = PathValue.Read(source, Path, out var owner, out var last);
			if (owner is INotifyPropertyChanged npc && last != null)
			{
				observed = npc;
				npc.PropertyChanged += SourceChanged;
			}
			// as MAUI: the target's default when the path does not resolve (no source, or no such member)
			if (last != null && (owner == null || owner.GetType().GetProperty(last, BindingFlags.Public | BindingFlags.Instance) == null
				&& owner.GetType().GetField(last, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) == null))
				value = clr != null ? initial : attachedProperty.DefaultValue;
			Write(value);
		}

		void SourceChanged(object sender, PropertyChangedEventArgs e)
		{
			var last = Path.Split('.').Last();
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == last)
				Write(PathValue.Read(source, Path, out _, out _));
		}

		void Write(object value)
		{
			updating = true;
			try
			{
				if (clr != null)
				{
					if (clr.CanWrite)
						clr.SetValue(target, ValueConverter.Convert(value, clr.PropertyType));
				}
				else
					target.SetValue(attachedProperty, value);
			}
			finally
			{
				updating = false;
			}
		}

		public void TargetChanged()
		{
			if (updating || clr == null || Path == "." || !target.IsTwoWay(clr.Name))
				return;
			PathValue.Write(source, Path, clr.GetValue(target));
		}

		public void Detach()
		{
			if (observed != null)
				observed.PropertyChanged -= SourceChanged;
			observed = null;
		}
	}
}

/// <summary>Reads and writes a binding path ("." or "A.B") on an object by reflection.</summary>
internal static class PathValue
{
	public static object Read(object source, string path, out object owner, out string last)
	{
		owner = null;
		last = null;
		if (path == ".")
			return source;
		var value = source;
		// The path is split only on dots, so an indexer such as Items[0] is looked up as a member
		// with that exact name, while MAUI reads indexers in a binding path.
		foreach (var part in path.Split('.'))
		{
			owner = value;
			last = part;
			if (value == null)
				return null;
			var p = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
			if (p != null)
				value = p.GetValue(value);
			else
			{
				// Fields, even non-public ones, are read as well, where a MAUI binding resolves
				// only public properties.
				var f = value.GetType().GetField(part, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				value = f?.GetValue(value);
			}
		}
		return value;
	}

	public static void Write(object source, string path, object value)
	{
		var parts = path.Split('.');
		var owner = parts.Length == 1 ? source : Read(source, string.Join('.', parts[..^1]), out _, out _);
		var p = owner?.GetType().GetProperty(parts[^1], BindingFlags.Public | BindingFlags.Instance);
		if (p != null && p.CanWrite && !Equals(p.GetValue(owner), value))
			p.SetValue(owner, ValueConverter.Convert(value, p.PropertyType));
	}
}

/// <summary>Converts a bound or XAML value to the type of the property it goes to.</summary>
internal static class ValueConverter
{
	/// <summary>Extra conversions from text that other parts of the stand-in register (Color, Thickness, ImageSource, ...).</summary>
	public static readonly Dictionary<Type, Func<string, object>> FromString = new();

	public static object Convert(object value, Type type)
	{
		if (value == null)
			return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
		if (type.IsInstanceOfType(value))
			return value;
		var underlying = Nullable.GetUnderlyingType(type) ?? type;
		if (underlying == typeof(string))
			return System.Convert.ToString(value, CultureInfo.CurrentCulture);
		if (value is string s)
		{
			if (FromString.TryGetValue(underlying, out var f))
				return f(s);
			foreach (var (t, conv) in FromString)
				if (underlying.IsAssignableFrom(t))
					return conv(s);
			if (underlying.IsEnum)
				return Enum.Parse(underlying, s.Trim(), true);
			if (underlying == typeof(TimeSpan))
				return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
			return System.Convert.ChangeType(s, underlying, CultureInfo.InvariantCulture);
		}
		if (underlying.IsEnum)
			return Enum.ToObject(underlying, value);
		if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
			return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
		var implicitOp = underlying.GetMethods(BindingFlags.Public | BindingFlags.Static)
			.Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
			.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == underlying
				&& m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
		if (implicitOp != null)
			return implicitOp.Invoke(null, new[] { value });
		return value;
	}
}

/// <summary>An element of the tree: a parent, children in tree order, names, and the BindingContext that flows down.</summary>
public class Element : BindableObject
{
	Element parent;
	readonly List<Element> children = new();

	public Element Parent
	{
		get => parent;
		set
		{
			if (ReferenceEquals(parent, value))
				return;
			parent = value;
			OnParentSet();
			if (!HasOwnBindingContext)
				BindingContextHasChanged();
		}
	}

	protected virtual void OnParentSet()
	{
	}

	internal override object InheritedBindingContext => parent?.BindingContext;

	/// <summary>Children in tree order, as the text device walks them.</summary>
	internal IReadOnlyList<Element> Children => children;

	internal void AddChild(Element child) => InsertChild(children.Count, child);

	internal void InsertChild(int index, Element child)
	{
		if (child == null)
			return;
		children.Insert(Math.Min(index, children.Count), child);
		child.Parent = this;
	}

	internal void RemoveChild(Element child)
	{
		if (child != null && children.Remove(child) && ReferenceEquals(child.parent, this))
			child.Parent = null;
	}

	internal void ClearChildren()
	{
		foreach (var c in children.ToList())
			RemoveChild(c);
	}

	/// <summary>A child's attached property changed (a Grid re-reads Row and Column).</summary>
	internal virtual void OnChildAttachedChanged(BindableObject child, BindableProperty property)
	{
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		foreach (var c in children.ToList())
			if (!c.HasOwnBindingContext)
				c.BindingContextHasChanged();
	}

	/// <summary>The x:Name that the XAML gave it (the text device shows it and finds it by it).</summary>
	internal string Name { get; set; }

	/// <summary>Names of the XAML (or template copy) whose root this element is.</summary>
	internal Dictionary<string, object> NameScope { get; set; }

	internal object FindName(string name)
	{
		for (var e = this; e != null; e = e.parent)
			if (e.NameScope != null && e.NameScope.TryGetValue(name, out var found))
				return found;
		return null;
	}

	public object FindByName(string name) => FindName(name);
}

public static class NameScopeExtensions
{
	public static T FindByName<T>(this Element element, string name) => (T)element.FindName(name);
}

/// <summary>Keyed resources with merged dictionaries, looked up as StaticResource.</summary>
public class ResourceDictionary : IDictionary<string, object>
{
	readonly Dictionary<string, object> items = new();

	public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

	public bool TryGetValue(string key, out object value)
	{
		if (items.TryGetValue(key, out value))
			return true;
		foreach (var d in MergedDictionaries.Reverse())
			if (d.TryGetValue(key, out value))
				return true;
		return false;
	}

	public object this[string key]
	{
		get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException(key);
		set => items[key] = value;
	}

	public void Add(string key, object value) => items.Add(key, value);
	public void Add(Style implicitStyle) => items[implicitStyle.TargetType.FullName] = implicitStyle;
	public void Add(ResourceDictionary merged) => MergedDictionaries.Add(merged);
	public bool ContainsKey(string key) => TryGetValue(key, out _);
	public bool Remove(string key) => items.Remove(key);
	public ICollection<string> Keys => items.Keys;
	public ICollection<object> Values => items.Values;
	public int Count => items.Count;
	public bool IsReadOnly => false;
	public void Add(KeyValuePair<string, object> item) => items.Add(item.Key, item.Value);
	public void Clear() => items.Clear();
	public bool Contains(KeyValuePair<string, object> item) => items.Contains(item);
	public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)items).CopyTo(array, arrayIndex);
	public bool Remove(KeyValuePair<string, object> item) => items.Remove(item.Key);
	public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Setter
{
	public BindableProperty Property { get; set; }
	public object Value { get; set; }

	internal void Apply(BindableObject target) => target.SetValue(Property, Value);
}

[ContentProperty(nameof(Setters))]
public class Style
{
	public Style(Type targetType) { TargetType = targetType; }
	public Type TargetType { get; }
	public IList<Setter> Setters { get; } = new List<Setter>();

	/// <summary>
	/// Setters overwrite the target's values directly, so a style applied after a local value
	/// replaces it, whereas in MAUI a locally set value wins over a style's setter.
	/// </summary>
	internal void Apply(BindableObject target)
	{
		foreach (var s in Setters)
			s.Apply(target);
	}
}

public abstract class TriggerBase : BindableObject
{
	public Type TargetType { get; }
	protected TriggerBase(Type targetType) { TargetType = targetType; }
	public IList<Setter> Setters { get; } = new List<Setter>();
	internal abstract void Attach(BindableObject target);
}

/// <summary>Applies its setters while the bound value equals Value, and puts the old values back when it does not.</summary>
[ContentProperty(nameof(Setters))]
public sealed class DataTrigger : TriggerBase
{
	public DataTrigger(Type targetType) : base(targetType) { }
	public BindingBase Binding { get; set; }
	public object Value { get; set; }

	internal override void Attach(BindableObject target)
	{
		var watcher = new Watcher(this, target);
		if (target is Element e)
			e.BindingContextChanged += (_, _) => watcher.BindingContext = e.BindingContext;
		watcher.BindingContext = target.BindingContext;
		watcher.SetBinding(nameof(Watcher.Current), Binding);
	}

	sealed class Watcher : BindableObject
	{
		readonly DataTrigger trigger;
		readonly BindableObject target;
		Dictionary<BindableProperty, object> saved;

		public Watcher(DataTrigger trigger, BindableObject target)
		{
			this.trigger = trigger;
			this.target = target;
		}

		public object Current
		{
			get => Get<object>();
			set
			{
				Set(value);
				var on = Equals(ValueConverter.Convert(trigger.Value, value?.GetType() ?? typeof(object)), value);
				if (on && saved == null)
				{
					saved = trigger.Setters.ToDictionary(s => s.Property, s => target.GetValue(s.Property));
					foreach (var s in trigger.Setters)
						s.Apply(target);
				}
				else if (!on && saved != null)
				{
					foreach (var (p, v) in saved)
						target.SetValue(p, v);
					saved = null;
				}
			}
		}
	}
}

/// <summary>
/// CreateContent returns null when no loader was given, where MAUI throws
/// InvalidOperationException.
/// </summary>
public class ElementTemplate
{
	readonly Func<object> load;

	public ElementTemplate() { }
	public ElementTemplate(Type type) { load = () => Activator.CreateInstance(type); }
	public ElementTemplate(Func<object> loadTemplate) { load = loadTemplate; }

	/// <summary>Makes a fresh copy of the template's content.</summary>
	public object CreateContent() => load?.Invoke();
}

public class DataTemplate : ElementTemplate
{
	public DataTemplate() { }
	public DataTemplate(Type type) : base(type) { }
	public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
}

public class ControlTemplate : ElementTemplate
{
	public ControlTemplate() { }
	public ControlTemplate(Type type) : base(type) { }
	public ControlTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
}
