// Stand-in of .NET MAUI (not served here): Microsoft.Maui.Controls' gesture recognizers. A recognizer is a child
// of the view that holds it (so CommandParameter bindings see the view's BindingContext); the text device taps
// and swipes through SendTapped and SendSwiped, naming the view it acts on as the sender.
using System.ComponentModel;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public interface IGestureRecognizer : INotifyPropertyChanged
{
}

public class GestureRecognizer : Element, IGestureRecognizer
{
}

public class TappedEventArgs : EventArgs
{
	public TappedEventArgs(object parameter) { Parameter = parameter; }

	public object Parameter { get; }
}

public class TapGestureRecognizer : GestureRecognizer
{
	public ICommand Command { get => Get<ICommand>(); set => Set(value); }
	public object CommandParameter { get => Get<object>(); set => Set(value); }

	public event EventHandler<TappedEventArgs> Tapped;

	/// <summary>The device taps the view that holds this recognizer: Command, then Tapped with CommandParameter.</summary>
	internal void SendTapped(Element sender)
	{
		var parameter = CommandParameter;
		if (Command?.CanExecute(parameter) == true)
			Command.Execute(parameter);
		Tapped?.Invoke(sender, new TappedEventArgs(parameter));
	}
}

public class SwipedEventArgs : EventArgs
{
	public SwipedEventArgs(object parameter, SwipeDirection direction)
	{
		Parameter = parameter;
		Direction = direction;
	}

	public object Parameter { get; }
	public SwipeDirection Direction { get; }
}

public class SwipeGestureRecognizer : GestureRecognizer
{
	public SwipeDirection Direction { get => Get<SwipeDirection>(); set => Set(value); }

	public event EventHandler<SwipedEventArgs> Swiped;

	/// <summary>The device swipes the view that holds this recognizer: Swiped when the direction is one it takes.</summary>
	internal void SendSwiped(Element sender, SwipeDirection direction)
	{
		if ((Direction & direction) != 0)
			Swiped?.Invoke(sender, new SwipedEventArgs(null, direction));
	}
}
