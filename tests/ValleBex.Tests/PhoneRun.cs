using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Maui.TextDevice;
using SkiaSharp;
using ValleBex.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValleBex.Tests;

/// <summary>The stand-in server in-process on 127.0.0.1, and the app from MauiProgram on the text device with a
/// fresh data folder, driven by the device's commands.</summary>
public sealed class PhoneRun : IAsyncDisposable
{
	readonly WebApplication server;
	/// <summary>
	/// Each run gets a new temp data folder, so no app data carries over between tests.
	/// </summary>
	readonly string data = Directory.CreateTempSubdirectory("vallebex-test").FullName;

	PhoneRun(WebApplication server) { this.server = server; }

	public Api.State State => Api.Server.StateOf(server);

	/// <summary>Starts the server; a request that <paramref name="answer"/> answers itself (true) goes no further.</summary>
	public static async Task<PhoneRun> StartAsync(Func<HttpContext, bool> answer = null)
	{
		// Port 0 lets the OS pick a free port. BaseUrl reads the port actually bound once the
		// server has started.
		var server = Api.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
		if (answer != null)
			server.Use(async (context, next) =>
			{
				// When answer returns true, the request ends here with whatever answer wrote or
				// set.
				if (!answer(context))
					await next();
			});
		await server.StartAsync();
		// ApiModel.URI is static and shared by every test. This is one reason the assembly turns
		// off parallel tests.
		ApiModel.URI = Api.Server.BaseUrl(server) + "/api/";
		return new PhoneRun(server);
	}

	/// <summary>Starts the app, runs the commands (and answers) to their end, and gives the device's transcript.</summary>
	public string Run(params string[] commands)
	{
		var output = new StringWriter();
		var code = new TextPhone(new StringReader(string.Join("\n", commands)), output, data).Run(MauiProgram.CreateMauiApp());
		// A nonzero exit code fails the test with the whole transcript as the message.
		Assert.True(code == 0, output.ToString());
		return output.ToString();
	}

	/// <summary>The first request whose path holds <paramref name="path"/> (after <paramref name="skip"/> such requests) fails
	/// with 500, or, when the network drops, is lost with the phone's network.</summary>
	public static Func<HttpContext, bool> FailOnce(string path, bool networkDrops = false, int skip = 0)
	{
		var failed = false;
		return context =>
		{
			// skip counts only matching requests, because the path test comes before it. With
			// skip: 1 the second match fails, and after that nothing fails.
			if (failed || !context.Request.Path.Value.Contains(path) || skip-- > 0)
				return false;
			failed = true;
			if (networkDrops)
				Phone.SetNetwork(false);
			// 503 when the network drops with the request, 500 otherwise.
			context.Response.StatusCode = networkDrops ? 503 : 500;
			return true;
		};
	}

	/// <summary>A small JPEG in a fresh temp folder: the path that the camera or gallery question is answered with.</summary>
	public static string Picture(string name = "foto.jpg", int width = 64)
	{
		var path = Path.Combine(Directory.CreateTempSubdirectory("vallebex-photo").FullName, name);
		// The height is three quarters of the width, so the default 64 gives 64×48.
		using var bitmap = new SKBitmap(width, width * 3 / 4);
		bitmap.Erase(SKColors.SaddleBrown);
		using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80);
		File.WriteAllBytes(path, data.ToArray());
		return path;
	}

	/// <summary>The login page's commands for the user, then the given ones.</summary>
	public static string[] LogIn(string user, string password, params string[] then) =>
		new[] { $"type xUsernameEntry {user}", $"type xPasswordEntry {password}", "tap xLoginButton" }.Concat(then).ToArray();

	/// <summary>The transcript from the last showing of the text to its end.</summary>
	public static string Tail(string screen, string from) => screen[screen.LastIndexOf(from, StringComparison.Ordinal)..];

	/// <summary>What the device printed after the command (up to the next command).</summary>
	public static string After(string screen, string command)
	{
		// Only the first occurrence counts, so for a repeated command this reads the output of its
		// first use.
		var start = screen.IndexOf("> " + command + "\n", StringComparison.Ordinal);
		Assert.True(start >= 0, "no command: " + command);
		// Skips the "> ", the command and the "\n", which is command.Length + 3 characters.
		start += command.Length + 3;
		var end = screen.IndexOf("\n> ", start, StringComparison.Ordinal);
		// The last command in the transcript reads to its end.
		return end < 0 ? screen[start..] : screen[start..end];
	}

	public async ValueTask DisposeAsync()
	{
		await server.StopAsync();
		await server.DisposeAsync();
	}
}
