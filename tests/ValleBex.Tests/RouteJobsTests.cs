using System.Text.RegularExpressions;
using Api;
using Microsoft.AspNetCore.Http;
using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>Jobs 3 (route details), 4 (picklist) and 5 (break), as kurt on today's route 5001 (index 0) or
/// tomorrow's route 5002 (index 1).</summary>
public class RouteJobsTests
{
	static string[] Kurt(params string[] then) => LogIn("kurt", "kurt123", then);

	/// <summary>
	/// The three commands that answer the warehouse login prompt; a refused login leaves an alert
	/// that the script must answer with "ok" before the next attempt.
	/// </summary>
	static string[] Admin(string login, string password) =>
		new[] { $"type txtLogin {login}", $"type txtPassword {password}", "tap btnConfirm" };

	[Fact]
	public async Task Route_details_list_the_stops_in_order_show_a_saved_pause_and_open_a_stop_once_the_picklist_is_closed()
	{
		await using var run = await PhoneRun.StartAsync();
		var route = run.State.Route(5002);
		// A loading status of 5 marks the picklist as closed, which lets a tapped stop open its
		// DeliveryPage instead of the picklist.
		route.LaveringsStatus = 5;
		run.State.Package("P110201").Status = 20;
		// Pauses are kept per route as start and end ticks: 11:00 and 11:30 on the route's day
		// must come back as the button text, and the pattern accepts either time separator.
		run.State.Pauses[5002] = (route.Date.AddHours(11).Ticks, route.Date.AddHours(11.5).Ticks);

		var screen = run.Run(Kurt("item RouteListView 1", "tap \"Bolig & Bo\""));

		var details = Tail(screen, "== RouteDetailsPage");
		Assert.Contains("Button OpenPluklisteButton: \"Plukliste (afsluttet)\"", details);
		Assert.Matches("btnOpenPausePage: \"Pause fra 11[:.]00 til 11[:.]30\"", details);
		Assert.Contains("[0] \"1\" | \"Plan. lev.\" | \"845\" | \"Tidsrum.\" | \"08:00 - 11:00\" | \"By.\" | \"4300 Holbæk\" | not_approved_circle | \"Lise Holm\" | \"Kalundborgvej 88\"", details);
		// Stop 2's package was set to 20 above; its row shows approved_circle and ends there,
		// without recipient name or address.
		Assert.Contains("[1] \"2\" | \"Plan. lev.\" | \"1000\" | \"Tidsrum.\" | \"09:00 - 12:00\" | \"By.\" | \"4360 Kirke Eskilstrup\" | approved_circle\n", details);
		Assert.Contains("[2] \"3\" | \"Plan. lev.\" | \"1145\" | \"Tidsrum.\" | \"10:00 - 14:00\" | \"By.\" | \"4300 Holbæk\" | not_approved_circle | \"Bolig & Bo\" | \"Nygade 2\"", details);
		Assert.Contains("== DeliveryPage", details);
		Assert.Contains("Label xDestName: \"Bolig & Bo\"", details);
	}

	[Fact]
	public async Task Tapping_a_stop_while_the_picklist_is_open_alerts_and_opens_the_picklist_instead()
	{
		await using var run = await PhoneRun.StartAsync();

		// The picklist is left open here, so "ok" answers the not-closed alert and the app moves
		// to the picklist.
		var screen = run.Run(Kurt("item RouteListView 0", "tap \"Jens Jensen\"", "ok"));

		Assert.Contains("Button OpenPluklisteButton: \"Pluklliste\"", screen);
		Assert.Contains("? alert: Plukliste ikke afsluttet / Afslut pluklisten inden du går videre.", screen);
		Assert.Contains("== PicklistPage", Tail(screen, "== "));
		Assert.DoesNotContain("== DeliveryPage", screen);
	}

	[Fact]
	public async Task The_picklist_hides_details_reports_missing_and_damaged_packages_and_closes_with_92_for_arrived_loadable_ones()
	{
		await using var run = await PhoneRun.StartAsync();
		// An open status 40 puts P100401 among the packages still to load, so it gets 92 along
		// with the untouched ones.
		run.State.Statuses.Add(new StatusRec { ID = 40, Name = "Genkørsel", IsOpen = true });
		run.State.Package("P100401").Status = 40;
		var photo = PhoneRun.Picture("defekt.jpg");

		// The wrong warehouse password is refused and answered with "ok", the next login confirms
		// the missing report, and the last confirms closing the picklist.
		var screen = run.Run(Kurt(new[] { "item RouteListView 0", "tap OpenPluklisteButton", "tap \"4\"", "show", "tap \"4\"",
				"tap \"P100101\"", "Emb. defekt", photo,
				"tap \"P100201\"", "Mangler" }
			.Concat(Admin("lager", "forkert")).Append("ok").Concat(Admin("lager", "lager123")).Append("show")
			.Append("tap btnComplete").Concat(Admin("lager", "lager123")).ToArray()));

		var s = run.State;
		Assert.Contains("[0] \"4\" | \"Hanne Sørensen\" | \"P100401\" | \"4300\"\n", screen);
		// Tapping stop 4 twice toggles its sender detail: the row appears once without "Afsender:"
		// and has it after the last tap, leaving HideDetails false on the server.
		Assert.Contains("[0] \"4\" | \"Hanne Sørensen\" | \"P100401\" | \"4300\" | \"Afsender:\"", Tail(screen, "> tap \"4\""));
		Assert.False(s.Package("P100401").HideDetails);
		Assert.Contains("? alert: Fejl / Login er ikke gyldigt", screen);
		var upload = Assert.Single(s.Uploads);
		Assert.Equal("P100101", upload.DeliveryId);
		Assert.True(new FileInfo(upload.Path).Length > 0);
		Assert.Contains(s.StatusLog, e => e.PackageId == "P100101" && e.StatusId == 80 && e.Url == upload.Url);
		Assert.Contains(s.StatusLog, e => e.PackageId == "P100201" && e.StatusId == 9 && e.User == "lager");
		Assert.Matches("\"P100201\" .*\"Mangler \\(fjernet fra plukliste\\)\"", After(Tail(screen, "> show"), "show"));
		// P100101 has 80 for damage and P100201 has 9 for missing, so neither is among the
		// packages given 92.
		Assert.Equal(new[] { "P100102", "P100303", "P100401" },
			s.StatusLog.Where(e => e.StatusId == 92).Select(e => e.PackageId).OrderBy(id => id));
		Assert.Equal(5, s.Route(5001).LaveringsStatus);
		Assert.Contains("Button OpenPluklisteButton: \"Plukliste (afsluttet)\"", Tail(screen, "== RouteDetailsPage"));
	}

	[Fact]
	public async Task Only_a_warehouse_user_with_a_password_of_five_or_more_characters_confirms_the_picklist_and_only_with_the_location_permission()
	{
		await using var run = await PhoneRun.StartAsync();
		run.State.Users.Add(new UserRec { ID = 202, Username = "lg", Password = "lag1", Title = "Lager" });

		// Three logins are refused: empty fields, kurt, who is no warehouse user, and lg, whose
		// password has four characters. A valid login then fails on the denied location
		// permission.
		var screen = run.Run(Kurt(new[] { "item RouteListView 0", "tap OpenPluklisteButton", "tap btnComplete", "tap btnConfirm", "ok" }
			.Concat(Admin("kurt", "kurt123")).Append("ok")
			.Concat(Admin("lg", "lag1")).Append("ok")
			.Append("deny LocationWhenInUse").Concat(Admin("lager", "lager123")).Append("Ok").ToArray()));

		// Splitting on the alert text gives one more part than there are alerts, so 3 means
		// exactly three.
		Assert.Equal(3, screen.Split("? alert: Fejl / Login er ikke gyldigt").Length - 1);
		Assert.Contains("? alert: Tilladelse mangler", screen);
		Assert.Equal(0, run.State.Route(5001).LaveringsStatus);
		Assert.Empty(run.State.StatusLog);
	}

	[Fact]
	public async Task With_the_routes_stops_gone_the_pause_button_says_the_pause_cannot_open()
	{
		var routeCalls = 0;
		await using var run = await PhoneRun.StartAsync(context =>
		{
			// The first two route requests pass through. From the third on, the server answers
			// with an empty array, so when the pause button is tapped the route has no stops.
			if (!context.Request.Path.Value.EndsWith("Rute/Get") || ++routeCalls < 3)
				return false;
			// The delegate is synchronous, so the write is waited on before the request is
			// reported as answered.
			context.Response.WriteAsync("[]").Wait();
			return true;
		});

		var screen = run.Run(Kurt("item RouteListView 0", "tap btnOpenPausePage", "ok"));

		Assert.Contains("? alert: Fejl / Pausen kunne ikke åbnes.", After(screen, "tap btnOpenPausePage"));
		Assert.DoesNotContain("== PausePage", screen);
	}

	[Fact]
	public async Task A_break_is_saved_on_the_server_with_a_reminder_10_minutes_before_shown_again_and_moved_with_its_reminder_and_a_refused_save_says_so()
	{
		// FailOnce makes the first pause save answer 500, so the first update ends in the "not
		// saved" alert and the second one saves.
		await using var run = await PhoneRun.StartAsync(FailOnce("Pause/Save"));
		var day = run.State.Route(5002).Date;

		// Slider step 9 gives a 45-minute break, 12:00 to 12:45, so each step is five minutes.
		// Each update is answered twice: the save question, then the alert that follows. The long
		// wait lets the device fire what it has scheduled.
		var screen = run.Run(Kurt("item RouteListView 1", "tap btnOpenPausePage", "time tpPauseStart 12:00", "slide slLength 9",
			"tap btnUpdate", "ok", "ok", "tap btnUpdate", "ok", "ok", "tap btnOpenPausePage", "show",
			"time tpPauseStart 12:30", "tap btnUpdate", "ok", "ok", "wait 172800"));

		Assert.Contains("? alert: Gem pausen? / Ønsker du at gemme pausen?", screen);
		Assert.Contains("? alert: Fejl / Pausen blev ikke gemt", screen);
		// The reminder is set 10 minutes before the start, so 12:00 gives 11:50. After the move to
		// 12:30, only the 12:20 reminder fires, so the earlier one was replaced.
		Assert.Contains($"* notification 5002 scheduled for {day:yyyy-MM-dd} 11:50: Pause: Du skal holde pause kl.", screen);
		Assert.Matches("btnOpenPausePage: \"Pause fra 12[:.]00 til 12[:.]45\"", screen);
		var pause = Tail(screen, "> show");
		Assert.Contains("TimePicker tpPauseStart: 12:00", pause);
		Assert.Contains("Slider slLength: 9", pause);
		// 12:30 plus 45 minutes is 13:15, stored as the route day plus 12.5 and 13.25 hours.
		Assert.Equal((day.AddHours(12.5).Ticks, day.AddHours(13.25).Ticks), run.State.Pauses[5002]);
		Assert.Equal(new[] { "* notification 12:20: Pause" }, Regex.Matches(screen, @"\* notification \d\d:\d\d: Pause").Select(m => m.Value));
	}

	[Fact]
	public async Task A_break_unchanged_from_the_default_or_less_than_45_minutes_ahead_is_refused()
	{
		await using var run = await PhoneRun.StartAsync();
		var before = DateTime.Now;
		var soon = before.AddMinutes(10);

		// The first update leaves the defaults untouched and is refused. The second moves the
		// start to ten minutes ahead and is refused as well.
		var screen = run.Run(Kurt("item RouteListView 0", "tap btnOpenPausePage", "tap btnUpdate", "ok",
			$"time tpPauseStart {soon:HH:mm}", "tap btnUpdate", "ok"));

		Assert.Contains("Slider slLength: 6", screen);
		// The default start is 45 minutes from now. Comparing with the time both before and after
		// the run allows for the minute changing while the script runs.
		Assert.True(screen.Contains($"tpPauseStart: {before.AddMinutes(45):HH:mm}") || screen.Contains($"tpPauseStart: {DateTime.Now.AddMinutes(45):HH:mm}"));
		Assert.Contains("? alert: Fejl i indtastning / Venligst angiv en gyldig periode", screen);
		Assert.Contains("? alert: Du kan ikke oprette en pause mindre end 45 minutter fra at den skal afholdes.", screen);
		Assert.Empty(run.State.Pauses);
		Assert.DoesNotContain("* notification", screen);
	}
}
