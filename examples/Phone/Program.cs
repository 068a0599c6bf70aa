// The host's part, as a phone's MAUI does it: start the app from MauiProgram and run it on the text device
// (stand-in of the phone). Usage: Phone [--api URL] [--data DIR] [--location LAT,LON] < commands
using Microsoft.Maui.TextDevice;
using ValleBex.Model;

TextPhoneOptions options;
try
{
	options = TextPhoneOptions.Parse(args);
}
catch (Exception e) when (e is ArgumentException or FormatException)
{
	Console.Error.WriteLine(e.Message);
	return 2;
}
if (options.Api != null)
{
	// the app's URI is the server's root followed by "api/"
	var api = options.Api.TrimEnd('/');
	ApiModel.URI = api.EndsWith("/api", StringComparison.OrdinalIgnoreCase) ? api + "/" : api + "/api/";
}
var app = ValleBex.MauiProgram.CreateMauiApp();
return new TextPhone(Console.In, Console.Out, options.Data, options.Latitude, options.Longitude).Run(app);
