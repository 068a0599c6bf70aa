// Stand-in of MAUI's XAML runtime loader (Microsoft.Maui.Controls.Xaml, not served here): InitializeComponent
// (made by the stand-in generator) calls LoadFromXaml, which finds the embedded .xaml of the x:Class and builds
// its tree onto the object: elements, attributes converted from text, markup extensions, events, templates.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Loads a page's XAML at run time. LoadFromXaml looks up the calling type's document by x:Class
/// among the .xaml resources embedded in that type's assembly, which are parsed once per assembly
/// and kept. A XamlBuilder then walks the document onto the given root object by reflection. Each
/// child element is created, entered into the name scope by x:Name, and filled from its attributes,
/// property elements and content. While an object is filled it sits on the ancestor list, so
/// StaticResource can search outward from it. A template keeps its element and builds a new copy
/// with a fresh builder each time it is loaded. Failures carry the file, line and column.
/// </summary>
public static class Extensions
{
	/// <summary>Builds the XAML whose x:Class is <paramref name="callingType"/> onto <paramref name="view"/> (the root).</summary>
	public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
	{
		var (file, doc) = XamlDocuments.Find(callingType);
		new XamlBuilder(file, view, new List<object>()).BuildRoot(doc.Root);
		return view;
	}
}

/// <summary>The assembly's embedded .xaml resources, by x:Class, parsed once.</summary>
internal static class XamlDocuments
{
	static readonly Dictionary<Assembly, Dictionary<string, (string, XDocument)>> byAssembly = new();

	public static (string File, XDocument Doc) Find(Type type)
	{
		Dictionary<string, (string, XDocument)> docs;
		lock (byAssembly)
		{
			if (!byAssembly.TryGetValue(type.Assembly, out docs))
			{
				docs = new();
				foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
				{
					using var stream = type.Assembly.GetManifestResourceStream(name);
					var doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
					if (doc.Root.Attribute(XamlBuilder.X + "Class") is XAttribute cls)
						docs[cls.Value] = (name, doc);
				}
				byAssembly[type.Assembly] = docs;
			}
		}
		return docs.TryGetValue(type.FullName, out var found) ? found
			: throw new InvalidOperationException($"No embedded XAML with x:Class=\"{type.FullName}\" in {type.Assembly.GetName().Name}");
	}
}

/// <summary>A XAML file that cannot be loaded: the message names the file and line.</summary>
internal sealed class XamlLoadException : InvalidOperationException
{
	/// <summary>
	/// A load failure comes out as this InvalidOperationException, whereas MAUI throws
	/// XamlParseException.
	/// </summary>
	public XamlLoadException(string message, Exception inner = null) : base(message, inner) { }
}

/// <summary>Builds one XAML document (or one copy of a template in it).</summary>
internal sealed class XamlBuilder
{
	public static readonly XNamespace Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
	public static readonly XNamespace Toolkit = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
	public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

	/// <summary>Text conversions by the target type's name (the types are the Controls' own: found by name).</summary>
	static readonly Dictionary<string, Func<string, Type, object>> converters = new()
	{
		["Thickness"] = Numbers,
		["CornerRadius"] = Numbers,
		["Rect"] = Numbers,
		["GridLength"] = GridLength,
		["ImageSource"] = (s, t) => t.GetMethod("FromFile", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) })
			?.Invoke(null, new object[] { s }) ?? throw new InvalidOperationException($"{t.Name} has no FromFile(string)"),
	};

	/// <summary>FontSize="Large" and the other named sizes.</summary>
	static readonly Dictionary<string, double> namedFontSizes = new(StringComparer.OrdinalIgnoreCase)
	{
		["Default"] = 14, ["Micro"] = 10, ["Small"] = 12, ["Caption"] = 12, ["Body"] = 16, ["Subtitle"] = 16,
		["Medium"] = 17, ["Header"] = 17, ["Large"] = 22, ["Title"] = 24,
	};

	static readonly Dictionary<XName, Type> types = new();

	static XamlBuilder()
	{
		// bindings and code that set text on these types (Image.Source = "{Binding SomeFileName}") convert as XAML does
		ValueConverter.FromString.TryAdd(typeof(Color), Color.Parse);
		foreach (var t in typeof(Element).Assembly.GetTypes())
			if (converters.TryGetValue(t.Name, out var f))
				ValueConverter.FromString.TryAdd(t, s => f(s.Trim(), t));
	}

	readonly string file;
	readonly object root;
	readonly List<object> ancestors;
	readonly Dictionary<string, object> names = new();

	/// <param name="root">The document's root: events hook its methods, also from template copies.</param>
	/// <param name="ancestors">Objects being built around this one, outermost first: their resources are looked up.</param>
	public XamlBuilder(string file, object root, List<object> ancestors)
	{
		this.file = file;
		this.root = root;
		this.ancestors = ancestors;
	}

	public void BuildRoot(XElement x)
	{
		if (root is Element e)
			e.NameScope = names;
		Fill(root, x);
	}

	/// <summary>Creates the object of a (non-root) element and builds it.</summary>
	object Create(XElement x, object parent)
	{
		var type = ResolveType(x.Name, x);
		if (typeof(ElementTemplate).IsAssignableFrom(type))
			return Template(type, x);
		if (type == typeof(Setter))
			return Setter(x, parent);
		var text = string.Concat(x.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
		if (text.Length > 0 && !x.HasElements)
			return Convert(text, type, null, x);
		object obj;
		try
		{
			obj = type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructor(new[] { typeof(Type) }) != null
				? Activator.CreateInstance(type, ResolveTypeName(Attr(x, "TargetType"), x)) // Style, DataTrigger
				: Activator.CreateInstance(type);
		}
		catch (Exception e) when (e is not XamlLoadException)
		{
			throw Fail(x, $"cannot create {type.Name}: {(e as TargetInvocationException)?.InnerException?.Message ?? e.Message}", e);
		}
		Fill(obj, x);
		return obj;
	}

	/// <summary>x:Name, attributes, then property elements and content.</summary>
	void Fill(object obj, XElement x)
	{
		if (x.Attribute(X + "Name") is XAttribute name)
		{
			names[name.Value] = obj;
			if (obj is Element e)
				e.Name = name.Value;
		}
		ancestors.Add(obj);
		try
		{
			foreach (var a in x.Attributes())
				Guard(a, () => Attribute(obj, a, x));
			foreach (var c in x.Elements())
			{
				if (c.Name.LocalName.Contains('.'))
					Guard(c, () => PropertyElement(obj, c));
				else
				{
					var value = Create(c, obj);
					Guard(c, () => Content(obj, value, c));
				}
			}
		}
		finally
		{
			ancestors.RemoveAt(ancestors.Count - 1);
		}
	}

	void Guard(XObject node, Action action)
	{
		try
		{
			action();
		}
		catch (Exception e) when (e is not XamlLoadException)
		{
			var inner = e is TargetInvocationException { InnerException: Exception ie } ? ie : e;
			throw Fail(node, inner.Message, inner);
		}
	}

	void Attribute(object obj, XAttribute a, XElement x)
	{
		if (a.IsNamespaceDeclaration)
			return;
		if (a.Name.Namespace == X)
		{
			// Only x:Class, x:Key and x:Name pass here. Any other x: attribute, such as
			// x:DataType, throws, while MAUI accepts it.
			if (a.Name.LocalName is "Class" or "Key" or "Name")
				return;
			throw Fail(a, $"unknown attribute x:{a.Name.LocalName}");
		}
		var local = a.Name.LocalName;
		if (local == "TargetType" && obj is Style or TriggerBase)
			return; // given to the constructor
		var dot = local.LastIndexOf('.');
		if (dot < 0)
		{
			Property(obj, local, a.Value, x);
			return;
		}
		// Grid.Row="1", NavigationPage.HasBackButton="False", ...: an attached property, or the type's own one
		var ns = a.Name.Namespace == XNamespace.None ? x.GetDefaultNamespace() : a.Name.Namespace;
		var owner = ResolveType(ns + local[..dot], x);
		var prop = local[(dot + 1)..];
		if (owner.IsInstanceOfType(obj) && (Prop(obj.GetType(), prop) != null || Event(obj.GetType(), prop) != null))
			Property(obj, prop, a.Value, x);
		else
			Attached(obj, owner, prop, Evaluate(a.Value, x), x);
	}

	/// <summary>Sets a property (or hooks an event) from an attribute's text.</summary>
	void Property(object obj, string name, string text, XElement x)
	{
		var type = obj.GetType();
		if (Event(type, name) is EventInfo ev)
		{
			Hook(obj, ev, text);
			return;
		}
		var p = Prop(type, name) ?? throw new InvalidOperationException($"{type.Name} has no property or event {name}");
		var value = Evaluate(text, x);
		if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(p.PropertyType))
		{
			var target = obj as BindableObject ?? throw new InvalidOperationException($"{{Binding}} on {type.Name}, which is not bindable");
			target.SetBinding(p.Name, binding);
		}
		else if (value is string s && p.Name is "RowDefinitions" or "ColumnDefinitions")
			Assign(obj, p, Definitions(s, p.Name[..^1], x), x);
		else
			Assign(obj, p, new List<object> { value }, x);
	}

	/// <summary>An attached property: its owner's static SetXxx, or for a binding its XxxProperty field.</summary>
	void Attached(object obj, Type owner, string name, object value, XElement x)
	{
		if (value is BindingBase binding)
		{
			var bp = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as BindableProperty
				?? throw new InvalidOperationException($"{owner.Name} has no attached property {name}Property to bind");
			var target = obj as BindableObject ?? throw new InvalidOperationException($"{{Binding}} on {obj.GetType().Name}, which is not bindable");
			target.SetBinding(bp, binding);
			return;
		}
		var set = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
			?? throw new InvalidOperationException($"{owner.Name} has no attached property {name} (static Set{name}) for {obj.GetType().Name}");
		set.Invoke(null, new[] { obj, Convert(value, set.GetParameters()[1].ParameterType, name, x) });
	}

	/// <summary>An event attribute hooks the document root's method of that name.</summary>
	void Hook(object obj, EventInfo ev, string methodName)
	{
		MethodInfo method = null;
		for (var t = root.GetType(); t != null && method == null; t = t.BaseType)
			method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
				.Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Length == 2 ? 0 : 1).FirstOrDefault();
		if (method == null)
			throw new InvalidOperationException($"{root.GetType().Name} has no method {methodName} for the {ev.Name} event");
		var handler = Delegate.CreateDelegate(ev.EventHandlerType, method.IsStatic ? null : root, method, false)
			?? throw new InvalidOperationException($"{root.GetType().Name}.{methodName} does not fit the {ev.Name} event ({ev.EventHandlerType.Name})");
		ev.AddEventHandler(obj, handler);
	}

	/// <summary>&lt;Grid.RowDefinitions&gt;, &lt;Frame.GestureRecognizers&gt;, &lt;BindableLayout.ItemTemplate&gt; (attached), ...</summary>
	void PropertyElement(object obj, XElement c)
	{
		var local = c.Name.LocalName;
		var dot = local.LastIndexOf('.');
		var owner = ResolveType(c.Name.Namespace + local[..dot], c);
		var name = local[(dot + 1)..];
		var values = c.Elements().Select(e => Create(e, obj)).ToList();
		if (owner.IsInstanceOfType(obj) && Prop(obj.GetType(), name) is PropertyInfo p)
			Assign(obj, p, values, c);
		else if (values.Count == 1)
			Attached(obj, owner, name, values[0], c);
		else
			throw new InvalidOperationException($"{obj.GetType().Name} has no property {name}, and an attached {owner.Name}.{name} takes one value");
	}

	/// <summary>A child element: a resource (by x:Key, an implicit style or a merged dictionary) or the [ContentProperty].</summary>
	void Content(object obj, object value, XElement c)
	{
		if (obj is ResourceDictionary rd)
		{
			if (c.Attribute(X + "Key") is XAttribute key)
				rd[key.Value] = value;
			else if (value is Style style)
				rd.Add(style);
			else if (value is ResourceDictionary merged)
				rd.Add(merged);
			else
				throw new InvalidOperationException($"a {value?.GetType().Name} in a ResourceDictionary needs an x:Key");
			return;
		}
		var cp = obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
			?? throw new InvalidOperationException($"{obj.GetType().Name} takes no content ({c.Name.LocalName})");
		var p = Prop(obj.GetType(), cp.Name) ?? throw new InvalidOperationException($"{obj.GetType().Name} has no content property {cp.Name}");
		Assign(obj, p, new List<object> { value }, c);
	}

	/// <summary>Sets the property to a single value, or adds the values to the collection that it holds.</summary>
	void Assign(object obj, PropertyInfo p, List<object> values, XElement x)
	{
		var settable = p.SetMethod?.IsPublic == true;
		var current = p.GetMethod?.IsPublic == true ? p.GetValue(obj) : null;
		var isCollection = current is IEnumerable && current is not string && CollectionAdd(current.GetType()) != null
			|| current == null && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string) && CollectionAdd(p.PropertyType) != null;
		if (values.Count == 1 && settable && (p.PropertyType.IsInstanceOfType(values[0]) || !isCollection))
		{
			p.SetValue(obj, Convert(values[0], p.PropertyType, p.Name, x));
			return;
		}
		if (!isCollection)
			throw new InvalidOperationException(settable ? $"{p.Name} takes one value" : $"{p.Name} is read-only");
		if (current == null)
		{
			if (!settable || p.PropertyType.IsAbstract || p.PropertyType.IsInterface)
				throw new InvalidOperationException($"{p.Name} holds no collection to add to");
			current = Activator.CreateInstance(p.PropertyType);
			p.SetValue(obj, current);
		}
		var add = CollectionAdd(current.GetType());
		var itemType = add.GetParameters()[0].ParameterType;
		foreach (var v in values)
			add.Invoke(current, new[] { Convert(v, itemType, null, x) });
	}

	/// <summary>The collection's Add(item): ICollection&lt;T&gt;.Add, else IList.Add.</summary>
	static MethodInfo CollectionAdd(Type t)
	{
		var generic = (t.IsInterface && t.IsGenericType ? new[] { t } : Array.Empty<Type>()).Concat(t.GetInterfaces())
			.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
		if (generic != null)
			return generic.GetMethod("Add");
		return typeof(IList).IsAssignableFrom(t) ? typeof(IList).GetMethod("Add") : null;
	}

	/// <summary>RowDefinitions="8*, 65*, Auto": one RowDefinition (Height) or ColumnDefinition (Width) each.</summary>
	List<object> Definitions(string text, string itemTypeName, XElement x)
	{
		var itemType = ResolveType(Maui + itemTypeName, x);
		var size = Prop(itemType, itemTypeName == "RowDefinition" ? "Height" : "Width")
			?? throw new InvalidOperationException($"{itemTypeName} has no Height/Width");
		var list = new List<object>();
		foreach (var part in text.Split(','))
		{
			var def = Activator.CreateInstance(itemType);
			size.SetValue(def, Convert(part.Trim(), size.PropertyType, size.Name, x));
			list.Add(def);
		}
		return list;
	}

	/// <summary>&lt;Setter Property="Margin" Value="..."/&gt; of a Style or DataTrigger: its property is the target type's.</summary>
	Setter Setter(XElement x, object parent)
	{
		var targetType = (parent as Style)?.TargetType ?? (parent as TriggerBase)?.TargetType
			?? throw Fail(x, "a Setter belongs in a Style or a trigger");
		foreach (var a in x.Attributes())
			if (a.Name.LocalName is not ("Property" or "Value"))
				throw Fail(a, $"unknown attribute {a.Name.LocalName} on Setter");
		var name = Attr(x, "Property");
		var p = Prop(targetType, name) ?? throw Fail(x, $"{targetType.Name} has no property {name}");
		object value = null;
		Guard(x, () => value = Convert(Evaluate(Attr(x, "Value"), x), p.PropertyType, name, x));
		// A new BindableProperty is created from the name, target type and property type, whereas
		// MAUI's Setter uses the target type's existing static XxxProperty field.
		return new Setter { Property = BindableProperty.Create(name, p.PropertyType, targetType), Value = value };
	}

	/// <summary>A DataTemplate or ControlTemplate: its content is built anew for each copy, with its own names.</summary>
	object Template(Type type, XElement x)
	{
		// Any attribute but x:Key, such as x:DataType, throws here, where MAUI accepts it on a
		// template.
		foreach (var a in x.Attributes())
			if (!a.IsNamespaceDeclaration && a.Name != X + "Key")
				throw Fail(a, $"unknown attribute {a.Name.LocalName} on {type.Name}");
		var content = x.Elements().ToList();
		if (content.Count != 1)
			throw Fail(x, $"a {type.Name} holds one element");
		var scope = ancestors.ToList();
		Func<object> load = () =>
		{
			var builder = new XamlBuilder(file, root, scope.ToList());
			var copy = builder.Create(content[0], null);
			if (copy is Element e)
				e.NameScope = builder.names;
			return copy;
		};
		return Activator.CreateInstance(type, load);
	}

	/// <summary>An attribute's value: a markup extension's result, or the text.</summary>
	object Evaluate(string text, XElement x)
	{
		if (text == null || !text.StartsWith('{'))
			return text;
		if (text.StartsWith("{}"))
			return text[2..];
		var body = text.Trim();
		if (!body.EndsWith('}'))
			throw Fail(x, $"unclosed markup extension {text}");
		body = body[1..^1].Trim();
		var space = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
		var ext = space < 0 ? body : body[..space];
		var positional = new List<string>();
		var named = new Dictionary<string, string>();
		foreach (var part in SplitArgs(space < 0 ? "" : body[(space + 1)..]))
		{
			var eq = part.IndexOf('=');
			var brace = part.IndexOf('{');
			if (eq > 0 && (brace < 0 || eq < brace))
				named[part[..eq].Trim()] = part[(eq + 1)..].Trim();
			else
				positional.Add(part);
		}
		string Arg(string key) => named.TryGetValue(key, out var v) ? v : positional.FirstOrDefault();

		var colon = ext.IndexOf(':');
		if (colon > 0 && x.GetNamespaceOfPrefix(ext[..colon]) == X)
			ext = "x:" + ext[(colon + 1)..];
		switch (ext)
		{
			case "StaticResource":
				return Resource(Arg("Key") ?? throw Fail(x, "StaticResource without a key"), x);
			case "Binding":
				// Only Path (or the first positional argument) and Source are read. Mode,
				// Converter, StringFormat and any other named arguments are dropped without error,
				// unlike MAUI, which applies them.
				var binding = new Binding(Arg("Path") ?? ".");
				if (named.TryGetValue("Source", out var source))
					binding.Source = Evaluate(source, x);
				return binding;
			case "x:Reference":
				var name = Arg("Name");
				return names.TryGetValue(name ?? "", out var found) ? found : throw Fail(x, $"x:Reference {name}: no such x:Name (yet)");
			case "x:Static":
				return Static(Arg("Member"), x);
			case "DataTemplate":
				return new DataTemplate(ResolveTypeName(Arg("TypeName"), x));
			// Only these five extensions are known. Others that MAUI provides, such as
			// DynamicResource or OnPlatform, throw here.
			default:
				throw Fail(x, $"unknown markup extension {{{ext}}}");
		}
	}

	/// <summary>Splits "A, B={x:Reference n}, Path=P" on the commas outside braces.</summary>
	static IEnumerable<string> SplitArgs(string args)
	{
		var depth = 0;
		var start = 0;
		for (var i = 0; i <= args.Length; i++)
		{
			if (i == args.Length || args[i] == ',' && depth == 0)
			{
				var part = args[start..i].Trim();
				if (part.Length > 0)
					yield return part;
				start = i + 1;
			}
			else if (args[i] == '{')
				depth++;
			else if (args[i] == '}')
				depth--;
		}
	}

	/// <summary>{StaticResource K}: the resources of the objects being built, innermost first, then the application's.</summary>
	object Resource(string key, XElement x)
	{
		for (var i = ancestors.Count - 1; i >= 0; i--)
		{
			var o = ancestors[i];
			var rd = o as ResourceDictionary ?? Prop(o.GetType(), "Resources")?.GetValue(o) as ResourceDictionary;
			if (rd != null && rd.TryGetValue(key, out var value))
				return value;
		}
		var app = ResolveType(Maui + "Application", x);
		var current = app.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
		if (current != null && Prop(current.GetType(), "Resources")?.GetValue(current) is ResourceDictionary appResources
			&& appResources.TryGetValue(key, out var appValue))
			return appValue;
		throw Fail(x, $"StaticResource {key} not found");
	}

	/// <summary>{x:Static Colors.White}: a static field or property.</summary>
	object Static(string member, XElement x)
	{
		var dot = member?.LastIndexOf('.') ?? -1;
		if (dot < 0)
			throw Fail(x, $"x:Static {member}: expected Type.Member");
		var type = ResolveTypeName(member[..dot], x);
		var name = member[(dot + 1)..];
		const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
		if (type.GetField(name, flags) is FieldInfo f)
			return f.GetValue(null);
		if (type.GetProperty(name, flags) is PropertyInfo p)
			return p.GetValue(null);
		throw Fail(x, $"x:Static: {type.Name} has no static {name}");
	}

	/// <summary>Converts an attribute's value (text, a resource, a reference) to the property's type.</summary>
	object Convert(object value, Type type, string propertyName, XElement x)
	{
		if (value == null || type.IsInstanceOfType(value))
			return value;
		var t = Nullable.GetUnderlyingType(type) ?? type;
		if (value is string s)
			return FromText(s.Trim(), t, propertyName, x);
		if (value is Color color && t != typeof(string))
			return FromColor(color, t) ?? throw new InvalidOperationException($"cannot make a {t.Name} of a Color");
		var converted = ValueConverter.Convert(value, t);
		return t.IsInstanceOfType(converted) ? converted
			: throw new InvalidOperationException($"cannot make a {t.Name} of a {value.GetType().Name}");
	}

	object FromText(string s, Type t, string propertyName, XElement x)
	{
		if (t == typeof(string) || t == typeof(object))
			return s;
		// Named sizes map to the fixed numbers in namedFontSizes, whereas MAUI takes them from the
		// platform.
		if (t == typeof(double) && propertyName == "FontSize" && namedFontSizes.TryGetValue(s, out var size))
			return size;
		if (t.IsEnum)
			return Enum.Parse(t, s, true);
		if (t == typeof(TimeSpan))
			return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
		if (t.IsPrimitive || t == typeof(decimal))
			return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		if (t == typeof(Color))
			return Color.Parse(s);
		if (t == typeof(Type))
			return ResolveTypeName(s, x);
		if (converters.TryGetValue(t.Name, out var convert))
			return convert(s, t);
		if (t.GetField(s, BindingFlags.Public | BindingFlags.Static) is FieldInfo f && t.IsAssignableFrom(f.FieldType))
			return f.GetValue(null); // LayoutOptions.StartAndExpand, Easing.SinOut, ...
		if (t.GetProperty(s, BindingFlags.Public | BindingFlags.Static) is PropertyInfo sp && t.IsAssignableFrom(sp.PropertyType))
			return sp.GetValue(null); // Keyboard.Numeric
		var space = s.IndexOf(' ');
		if (space > 0 && TryResolveType(Maui + s[..space]) is Type shape && t.IsAssignableFrom(shape))
		{
			// StrokeShape="RoundRectangle 10,10,10,10"
			var obj = Activator.CreateInstance(shape);
			var radius = Prop(shape, "CornerRadius") ?? throw new InvalidOperationException($"{shape.Name} has no CornerRadius");
			radius.SetValue(obj, FromText(s[(space + 1)..].Trim(), radius.PropertyType, radius.Name, x));
			return obj;
		}
		if (Color.TryParse(s, out var color) && FromColor(color, t) is object brush)
			return brush; // Background="White"
		throw new InvalidOperationException($"cannot convert \"{s}\" to {t.Name}");
	}

	/// <summary>A Color for a property of another type (a Brush): a constructor taking a Color, or an implicit conversion.</summary>
	static object FromColor(Color color, Type t)
	{
		if (color == null)
			return null;
		foreach (var candidate in new[] { t }.Concat(t.Assembly.GetTypes().Where(c => c != t && t.IsAssignableFrom(c))))
			if (!candidate.IsAbstract && candidate.GetConstructor(new[] { typeof(Color) }) is ConstructorInfo ctor)
				return ctor.Invoke(new object[] { color });
		var converted = ValueConverter.Convert(color, t);
		return t.IsInstanceOfType(converted) ? converted : null;
	}

	/// <summary>"10", "10,20", "1,2,3,4": the constructor with that many numbers (Thickness, CornerRadius, Rect).</summary>
	static object Numbers(string s, Type t)
	{
		var parts = s.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
		var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length
			&& c.GetParameters().All(p => p.ParameterType.IsPrimitive))
			?? throw new InvalidOperationException($"{t.Name} has no constructor of {parts.Length} numbers");
		return ctor.Invoke(ctor.GetParameters().Select((p, i) => System.Convert.ChangeType(parts[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
	}

	/// <summary>"Auto", "*", "2*", "50".</summary>
	static object GridLength(string s, Type t)
	{
		if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
			return t.GetField("Auto")?.GetValue(null) ?? t.GetProperty("Auto")?.GetValue(null);
		var star = s.EndsWith('*');
		var number = star ? (s.Length == 1 ? 1 : double.Parse(s[..^1], CultureInfo.InvariantCulture)) : double.Parse(s, CultureInfo.InvariantCulture);
		var ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 2 && c.GetParameters()[1].ParameterType.IsEnum)
			?? throw new InvalidOperationException($"{t.Name} has no constructor (double, GridUnitType)");
		var unitType = ctor.GetParameters()[1].ParameterType;
		return ctor.Invoke(new[] { number, Enum.Parse(unitType, star ? "Star" : "Absolute") });
	}

	/// <summary>"Button", "local:MainPage": a type named with the element's prefixes.</summary>
	Type ResolveTypeName(string name, XElement x)
	{
		if (string.IsNullOrEmpty(name))
			throw Fail(x, "a type name is missing");
		var colon = name.IndexOf(':');
		var ns = colon < 0 ? x.GetDefaultNamespace() : x.GetNamespaceOfPrefix(name[..colon]) ?? throw Fail(x, $"unknown prefix in {name}");
		return ResolveType(ns + name[(colon + 1)..], x);
	}

	Type ResolveType(XName name, XElement x)
		=> TryResolveType(name) ?? throw Fail(x, $"unknown type {name.LocalName} ({name.NamespaceName})");

	/// <summary>The default xmlns covers Controls, Controls.Shapes and Graphics; clr-namespace:N is N in any loaded assembly.</summary>
	Type TryResolveType(XName name)
	{
		lock (types)
			if (types.TryGetValue(name, out var known))
				return known;
		var ns = name.NamespaceName;
		var local = name.LocalName;
		string[] candidates;
		// The toolkit's xmlns is searched in CommunityToolkit.Maui.Views only, while the toolkit
		// also maps it to its behaviors, converters and other namespaces.
		if (name.Namespace == X)
			candidates = new[] { "System." + local };
		else if (name.Namespace == Maui)
			candidates = new[] { "Microsoft.Maui.Controls." + local, "Microsoft.Maui.Controls.Shapes." + local, "Microsoft.Maui.Graphics." + local };
		else if (name.Namespace == Toolkit)
			candidates = new[] { "CommunityToolkit.Maui.Views." + local };
		else if (ns.StartsWith("clr-namespace:"))
			candidates = new[] { ns["clr-namespace:".Length..].Split(';')[0].Trim() + "." + local };
		else
			return null;
		var found = Search(candidates);
		if (found == null)
		{
			// an assembly that the app references but that nothing has loaded yet
			foreach (var reference in root.GetType().Assembly.GetReferencedAssemblies())
				try { Assembly.Load(reference); } catch (IOException) { }
			found = Search(candidates);
		}
		if (found != null)
			lock (types)
				types[name] = found;
		return found;
	}

	static Type Search(string[] fullNames)
	{
		var assemblies = new[] { typeof(Element).Assembly, typeof(Color).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
		foreach (var a in assemblies)
			foreach (var n in fullNames)
				if (a.GetType(n) is Type t)
					return t;
		return null;
	}

	/// <summary>The most derived public instance property of that name (a `new` one hides the base's).</summary>
	static PropertyInfo Prop(Type type, string name)
	{
		for (var t = type; t != null; t = t.BaseType)
			if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is PropertyInfo p)
				return p;
		return null;
	}

	static EventInfo Event(Type type, string name)
	{
		for (var t = type; t != null; t = t.BaseType)
			if (t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is EventInfo e)
				return e;
		return null;
	}

	string Attr(XElement x, string name) => (string)x.Attribute(name) ?? throw Fail(x, $"{x.Name.LocalName} needs {name}=");

	XamlLoadException Fail(XObject node, string message, Exception inner = null)
	{
		var line = node as IXmlLineInfo;
		var where = line != null && line.HasLineInfo() ? $"({line.LineNumber},{line.LinePosition})" : "";
		return new XamlLoadException($"{file}{where}: {message}", inner);
	}
}
