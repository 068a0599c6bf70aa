/*
 * Plain exception type, created bare or with a message for Exception.
 */
namespace ValleBex;

public class NoNetworkException : Exception
{
	public NoNetworkException()
	{
	}

	public NoNetworkException(string message)
		: base(message)
	{
	}
}
