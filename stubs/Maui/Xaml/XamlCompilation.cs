// Stand-in of MAUI's XAML compilation switch (Microsoft.Maui.Controls.Xaml, not served here): the stand-in loader
// always reads the embedded XAML at run time, so the attribute only records the choice.
namespace Microsoft.Maui.Controls.Xaml;

[Flags]
public enum XamlCompilationOptions
{
	Skip = 1,
	Compile = 2,
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
public sealed class XamlCompilationAttribute : Attribute
{
	public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }

	public XamlCompilationOptions XamlCompilationOptions { get; set; }
}
