/*
 * Checks login, logout and the pages reached right after logging in by scripting the text device
 * through PhoneRun and reading the printed transcript. Most tests log in with PhoneRun's LogIn and
 * inspect one page's last render with Tail; inputs echo as "> command", which Tail also uses as a
 * marker. Two tests read static fields of Connectivity and MessagingCenter by reflection to check
 * that pages left behind no longer hold subscriptions.
 */
using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>
/// Each test gets its own PhoneRun, disposed by await using when the test ends.
/// </summary>
public class LoginTests
{
	[Fact]
	public async Task A_driver_logs_in_after_a_wrong_password_and_sees_the_route_overview()
	{
		await using var run = await PhoneRun.StartAsync();

		// A wrong password is answered with ok, the right one is first tried with the network off,
		// and the third tap, with the network back, logs in.
		var screen = run.Run(
			"type xUsernameEntry kurt", "type xPasswordEntry forkert", "tap xLoginButton", "ok",
			"type xPasswordEntry kurt123", "network off", "tap xLoginButton", "ok", "network on", "tap xLoginButton");

		Assert.Contains("? alert: Ugyldigt login", screen);
		Assert.Contains("? alert: Ingen netværk", Tail(screen, "> network off"));
		Assert.Contains("== RouteOverviewPage", screen);
		Assert.Contains("\"Rute 11 Holbæk\"", screen);
		// The preferences file is read straight from the phone's data directory: it must hold
		// neither the password nor a Basic authorization value.
		var settings = File.ReadAllText(Path.Combine(Microsoft.Maui.TextDevice.Phone.DataDirectory, "preferences.json"));
		Assert.DoesNotContain("kurt123", settings);
		Assert.DoesNotContain("Basic ", settings);
	}

	[Fact]
	public async Task An_empty_field_does_nothing()
	{
		await using var run = await PhoneRun.StartAsync();

		// Login is tapped with both fields empty, with only the user name, and with only the
		// password after the user name is cleared by typing nothing.
		var screen = run.Run("tap xLoginButton", "type xUsernameEntry kurt", "tap xLoginButton",
			"type xPasswordEntry kurt123", "type xUsernameEntry ", "tap xLoginButton", "show");

		Assert.DoesNotContain("? alert", screen);
		// The login button must never be shown as disabled either.
		Assert.DoesNotContain("[disabled]", screen);
		Assert.StartsWith("== MainPage", Tail(screen, "== "));
	}

	[Theory]
	[InlineData("kurt", "kurt123", "== RouteOverviewPage")]
	[InlineData("lager", "lager123", "== WarehousePage")]
	public async Task Logged_in_before_the_app_opens_straight_on_the_overview_or_the_warehouse_menu(string user, string password, string page)
	{
		await using var run = await PhoneRun.StartAsync();
		// The login alone must end on the given page.
		Assert.StartsWith(page, Tail(run.Run(LogIn(user, password)), "== "));

		// A second Run holding only show must start on that same page, never on MainPage.
		var again = run.Run("show");

		Assert.StartsWith(page, again);
		Assert.DoesNotContain("== MainPage", again);
	}

	[Fact]
	public async Task The_route_overview_lists_the_routes_refreshes_and_its_back_button_asks_and_logs_out()
	{
		await using var run = await PhoneRun.StartAsync();
		// Formats a seeded route's date the way the overview prints it.
		string Day(int id) => run.State.Route(id).Date.ToString("dd.MM.yyyy");

		var screen = run.Run(LogIn("kurt", "kurt123", "refresh RouteListView", "show", "network off", "refresh RouteListView", "ok",
			"network on", "tap btnGoBack", "Nej", "tap btnGoBack", "Ja"));

		var overview = Tail(screen, "== RouteOverviewPage");
		// Each row holds name, date, start time, end time and number of stops; the routes have 4
		// and 3 stops.
		Assert.Contains($"[0] \"Rute 11 Holbæk\" | \"{Day(5001)}\" | \"Start:\" | \"07.00\" | \"Slut:\" | \"15.30\" | \"Antal stop:\" | \"4\"\n", overview);
		Assert.Contains($"[1] \"Rute 12 Holbæk\" | \"{Day(5002)}\" | \"Start:\" | \"07.30\" | \"Slut:\" | \"14.00\" | \"Antal stop:\" | \"3\"\n", overview);
		Assert.Contains("ListView RouteListView: 2 items\n", overview);
		// Once a refresh finishes, no render after it may still show the refreshing flag.
		Assert.DoesNotContain("[refreshing]", After(screen, "refresh RouteListView"));
		Assert.Contains("? alert: Ingen forbindelse til internettet", Tail(screen, "> network off"));
		// A refresh that fails offline must also clear the flag once its alert is dismissed.
		Assert.DoesNotContain("[refreshing]", Tail(screen, "> ok"));
		Assert.Contains("Button btnHistory: \"Rutehistorik\"", overview);
		Assert.Contains("Button btnQuickScan: \"Pakke opslag\"", overview);
		// Splitting on the prompt gives one more part than occurrences: two prompts, "Nej" to the
		// first and "Ja" to the second.
		Assert.Equal(2, screen.Split("? alert: Log af / Er du sikker på at du vil logge af?").Length - 1);
		Assert.StartsWith("== MainPage", Tail(screen, "== "));
		// The logout sticks: a new Run shows MainPage.
		Assert.StartsWith("== MainPage", run.Run("show"));
	}

	[Fact]
	public async Task The_header_shows_the_user_follows_the_network_and_logs_out_after_asking()
	{
		await using var run = await PhoneRun.StartAsync();

		// Opening and leaving a route twice creates page headers that must all drop their
		// handlers; the first logout is cancelled and the second accepted.
		var screen = run.Run(LogIn("mette", "mette123", "item RouteListView 0", "back", "item RouteListView 0", "back",
			"network off", "network on", "item RouteListView 0", "tap \"Logget ind som\"", "cancel", "show", "tap \"Logget ind som\"", "ok"));

		Assert.Contains("Label lblUserName: \"mette\"", screen);
		Assert.Contains("Image imgConnectionStatus: not_connected", Tail(screen, "> network off"));
		Assert.Contains("Image imgConnectionStatus: connected", Tail(screen, "> network on"));
		Assert.Contains("== RouteDetailsPage", Tail(screen, "> cancel"));
		Assert.Contains("? alert: Log af? / Er du sikker på at du vil logge af?", Tail(screen, "> cancel"));
		Assert.StartsWith("== MainPage", Tail(screen, "== "));
		// the headers of the pages left no longer follow the network
		var handlers = (Delegate)typeof(Microsoft.Maui.Networking.Connectivity)
			.GetField("ConnectivityChanged", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		// None of the handlers left on ConnectivityChanged may belong to a header or route details
		// page, which shows each page unsubscribed when it was left.
		Assert.DoesNotContain(handlers.GetInvocationList(), handler => handler.Target is HeaderControl or RouteDetailsPage);
		Assert.StartsWith("== MainPage", run.Run("show"));
	}

	[Fact]
	public async Task The_header_of_the_pause_page_shows_the_user_follows_the_network_and_logs_out_to_the_login()
	{
		await using var run = await PhoneRun.StartAsync();

		var screen = run.Run(LogIn("kurt", "kurt123", "item RouteListView 0", "tap btnOpenPausePage", "network off", "network on",
			"tap \"Logget ind som\"", "ok"));

		Assert.Contains("Label lblUserName: \"kurt\"", Tail(screen, "== PausePage"));
		Assert.Contains("Image imgConnectionStatus: not_connected", Tail(screen, "> network off"));
		Assert.Contains("Image imgConnectionStatus: connected", Tail(screen, "> network on"));
		Assert.Contains("? alert: Log af? / Er du sikker på at du vil logge af?", Tail(screen, "== PausePage"));
		Assert.StartsWith("== MainPage", Tail(screen, "== "));
		// the pause page left no longer follows the network
		var subscriptions = (System.Collections.IEnumerable)typeof(Microsoft.Maui.Controls.MessagingCenter)
			.GetField("subscriptions", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		// Each subscription entry exposes a Subscriber property; none may still be a PausePage.
		Assert.DoesNotContain(subscriptions.Cast<object>(), s => s.GetType().GetProperty("Subscriber").GetValue(s) is PausePage);
		Assert.StartsWith("== MainPage", run.Run("show"));
	}

	[Fact]
	public async Task The_warehouse_menu_shows_the_five_scan_buttons_and_each_scan_page_goes_back_to_it()
	{
		await using var run = await PhoneRun.StartAsync();
		var buttons = new[] { "btnLookUp", "btnScanReceive", "btnScanReturn", "btnScanDamaged", "btnRunningScan" };

		// Each scan button is tapped and left with back, the menu is shown, then the look-up is
		// tried offline.
		var screen = run.Run(LogIn("lager", "lager123", buttons.SelectMany(b => new[] { $"tap {b}", "back" }).Append("show")
			.Concat(new[] { "network off", "tap btnLookUp", "back", "ok" }).ToArray()));

		var menu = After(screen, "show");
		foreach (var text in new[] { "Se pakke data", "Scan ankomst", "Scan retur", "Scan emb. defekt", "Scan undervejs" })
			Assert.Contains($": \"{text}\"", menu);
		foreach (var header in new[] { "OPSLAG", "ANKOMST", "RETUR", "EMB. DEFEKT", "UNDERVEJS" })
			Assert.Contains($"Label lblHeader: \"SCAN - {header}\"", screen);
		// Five backs from the scan pages and a sixth from the offline look-up each print the menu
		// next, so the marker appears six times.
		Assert.Equal(6, screen.Split("> back\n== WarehousePage").Length - 1);
		Assert.Contains("? alert: Ingen forbindelse til internettet", Tail(screen, "> network off"));
	}
}
