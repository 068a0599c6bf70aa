/*
 * Scripts route history, the driver's quick package look-up and the warehouse scan pages through
 * PhoneRun, then checks both the transcript and the test server's state. Each script is a
 * collection expression that spreads Login's commands in front of the steps. FailOnce makes one
 * named server request fail, so a single run shows the error path and then the success path. After
 * and Tail cut the transcript from a marker so each assertion sees only what a given step printed.
 */
using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>Route history (job 15), the driver's package look-up (16) and the warehouse scan (19).</summary>
public class LookupAndWarehouseTests
{
	[Fact]
	public async Task Route_history_lists_past_routes_newest_first_and_a_routes_stops_one_row_per_address()
	{
		// skip: 1 lets the first GetHistoricRoutes call through and fails the second, which is the
		// reload on coming back from a route's stops.
		await using var run = await PhoneRun.StartAsync(FailOnce("GetHistoricRoutes", skip: 1));

		var screen = run.Run([.. Login("kurt"), "tap btnHistory", "item RouteListView 0", "back", "ok", "network off", "refresh RouteListView", "ok"]);

		Assert.Contains("? alert: Fejl", After(screen, "back")); // a failed reload says so
		var history = After(screen, "tap btnHistory");
		Assert.Contains("ListView RouteListView: 2 items", history);
		// Newest first: the route from one day back is row 0 and the one from three days back row
		// 1.
		Assert.Contains($"[0] \"Rute 11 Holbæk\" | \"{Day(-1)}\"", history);
		Assert.Contains($"[1] \"Rute 12 Holbæk\" | \"{Day(-3)}\"", history);
		// three packages at two addresses: two rows
		var stops = After(screen, "item RouteListView 0");
		Assert.Contains("ListView RouteListView: 2 items", stops);
		Assert.Contains("[0] \"1\" | \"Bent Mikkelsen\" | \"Slotsvej 4\" | \"4300 Holbæk\"", stops);
		Assert.Contains("[1] \"2\" | \"Anne Kjær\" | \"Stenhusvej 20\" | \"4300 Holbæk\"", stops);
		Assert.Contains("? alert: Ingen forbindelse til internettet", Tail(screen, "> network off"));
	}

	[Fact]
	public async Task A_looked_up_package_shows_its_delivery_is_marked_91_and_its_weight_volume_and_damage_reach_the_server()
	{
		// The first look-up of a package fails, and the same barcode is scanned again offline
		// later in the script.
		await using var run = await PhoneRun.StartAsync(FailOnce("getdelivery"));

		// Location is denied for one scan and camera access for one damage tap; "tolv" is a
		// non-numeric weight refused before 12 is saved; the last weight is entered with the
		// network off.
		var screen = run.Run([.. Login("kurt"), "tap btnQuickScan", "scan P110301", "ok", "deny LocationWhenInUse", "scan P110101", "allow LocationWhenInUse", "scan P110201",
			"tap lblWeight", "type txtValue tolv", "tap btnSave", "ok", "type txtValue 12", "tap btnSave",
			"tap lblVolume", "type txtValue 2", "tap btnSave",
			"deny Camera", "tap scanDamagedButton", "Ok", "allow Camera", "tap scanDamagedButton", PhoneRun.Picture(),
			"network off", "tap lblWeight", "type txtValue 3", "tap btnSave", "ok", "tap txtBarcode", "scan P110301", "ok", "network on",
			"tap txtBarcode", "scan UKENDT"]);

		// The failed fetch must show the error alert and not the not-found text.
		Assert.Contains("? alert: Fejl / Pakken kunne ikke hentes.", After(screen, "scan P110301"));
		Assert.DoesNotContain("PAKKE IKKE FUNDET", After(screen, "scan P110301"));
		// With location denied the look-up still shows its route.
		Assert.Contains("lblRouteRef: \"Rute 12 Holbæk\"", After(screen, "scan P110101"));
		Assert.Contains("? alert: Tilladelse mangler", After(screen, "tap scanDamagedButton"));
		var offline = Tail(screen, "> network off");
		Assert.Contains("? alert: Ingen netværk", offline);
		Assert.Contains("? alert: Ingen forbindelse til internettet", offline);
		var found = After(screen, "scan P110201");
		foreach (var label in new[] { "lblRouteRef: \"Rute 12 Holbæk\"", "lblStopNo: \"2\"", $"lblDeliveryDate: \"{Day(1)}\"",
			         "lblColli: \"1\"", "lblWeight: \"70,0000 Kg\"", "lblVolume: \"1,5000 M2\"" })
			Assert.Contains(label, found);
		Assert.Contains("? alert: Ugyldig værdi", After(screen, "tap btnSave"));
		var package = run.State.Package("P110201");
		// The server keeps 12 and 2: the weight of 3 entered offline never reached it.
		Assert.Equal((12.0, 2.0), (package.Weight, package.Volume));
		var events = run.State.StatusLog.Where(e => e.PackageId == "P110201").ToList();
		// Looking the package up logs 91, and the damage photo adds 80 after it.
		Assert.Equal(new[] { 91, 80 }, events.Select(e => e.StatusId));
		// The damage photo is uploaded under the package id, and its Url is the one on the 80
		// entry.
		Assert.Equal(Assert.Single(run.State.Uploads, u => u.DeliveryId == "P110201").Url, events[1].Url);
		// unknown: nothing to show, and no "Emb. defekt" left for the last package
		var unknown = After(screen, "scan UKENDT");
		Assert.Contains("lblRouteRef: \"PAKKE IKKE FUNDET\"", unknown);
		Assert.DoesNotContain("lblWeight", unknown);
		Assert.DoesNotContain("Emb. defekt", unknown);
	}

	[Fact]
	public async Task Warehouse_scans_look_up_return_send_under_way_and_damage_check_the_hub_and_remeasure()
	{
		await using var run = await PhoneRun.StartAsync(FailOnce("getdelivery"));
		var photo = PhoneRun.Picture();

		// Look-up with one failed and one unknown scan, a return scanned first without a position
		// and then with one, an under-way scan, then a damage scan with a reason and photo
		// followed by two remeasures and an offline one.
		var screen = run.Run([.. Login("lager"),
			"tap btnLookUp", "tap txtBarcode", "scan P110301", "ok", "scan P100101", "scan P200101", "ok", "scan UKENDT", "tap \"Tilbage\"",
			"tap btnScanReturn", "tap txtBarcode", "location none", "scan P100201", "ok", "location 55.6761 12.5683", "scan P100201", "tap \"Tilbage\"",
			"tap btnRunningScan", "tap txtBarcode", "scan P100301", "tap \"Tilbage\"",
			"tap btnScanDamaged", "tap txtBarcode", "scan P110301", "Knust hjørne", photo, "type txtBarcode P100101",
			"tap lblWeight", "type txtValue 5", "tap btnSave", "tap lblVolume", "type txtValue 1", "tap btnSave",
			"network off", "tap lblWeight", "type txtValue 9", "tap btnSave", "ok", "tap txtBarcode", "scan P110301", "ok"]);

		Assert.Contains("? alert: Fejl / Pakken kunne ikke hentes.", After(screen, "scan P110301"));
		Assert.DoesNotContain("IKKE FUNDET", After(screen, "scan P110301"));
		Assert.Contains("? alert: Fejl / Der er ingen adgang til din placering.", After(screen, "scan P100201"));
		var lookup = After(screen, "scan P100101");
		Assert.Contains("lblRouteRef: \"Rute 11 Holbæk\"", lookup);
		Assert.Contains("lblWeight: \"48,5000 Kg\"", lookup);
		Assert.DoesNotContain("Forkert hub", lookup);                      // hub 61 is lager's (licence 1)
		Assert.Contains("? alert: Forkert hub", After(screen, "scan P200101")); // hub 62
		Assert.Contains("Label: \"IKKE FUNDET\"", After(screen, "scan UKENDT"));
		Assert.Contains("lblRouteRef: \"Rute 12 Holbæk\"", After(screen, photo));
		var offline = Tail(screen, "> network off");
		Assert.Contains("? alert: Ingen netværk", offline);
		Assert.Contains("? alert: Ingen forbindelse til internettet", offline);

		var s = run.State;
		// Warehouse look-ups log nothing, and the return only logs once a position is available,
		// so three entries remain.
		Assert.Equal(new[] { ("P100201", 10), ("P100301", 21), ("P110301", 80) }, s.StatusLog.Select(e => (e.PackageId, e.StatusId)));
		var damage = s.StatusLog[^1];
		Assert.Equal("Knust hjørne", damage.Comment);
		Assert.Equal(Assert.Single(s.Uploads).Url, damage.Url);
		var package = s.Package("P110301");
		// The offline weight of 9 is not applied; the server keeps the values 5 and 1.
		Assert.Equal((5.0, 1.0), (package.Weight, package.Volume));
		Assert.Equal(61, package.Delivery.Planning_Status);
		Assert.Equal("Kontrol målt/vejet", package.Delivery.DestRemark.Trim()); // once, after two changes
	}

	[Fact]
	public async Task Arrival_scan_sends_90_and_shows_the_route_only_for_packages_due_by_the_18_oclock_rule()
	{
		await using var run = await PhoneRun.StartAsync();
		// The hour is read before the script and again after it; if 18:00 passes while it runs,
		// the today check below is skipped instead of failing.
		var beforeSix = DateTime.Now.Hour < 18;

		var screen = run.Run([.. Login("lager"), "tap btnScanReceive", "tap txtBarcode", "scan P110101", "scan P100102", "scan P090101"]);

		Assert.Contains("lblRouteRef: \"Rute 12 Holbæk\"", After(screen, "scan P110101")); // tomorrow: always
		Assert.DoesNotContain("lblRouteRef", After(screen, "scan P090101"));              // yesterday: never
		Assert.Contains("lblStopNo: \"1\"", After(screen, "scan P090101"));
		if (beforeSix == DateTime.Now.Hour < 18)                                          // today: only until 18:00
			Assert.Equal(beforeSix, After(screen, "scan P100102").Contains("lblRouteRef: \"Rute 11 Holbæk\""));
		// Every arrival scan logs 90, whatever its day; only the route label depends on the day.
		Assert.Equal(new[] { ("P110101", 90), ("P100102", 90), ("P090101", 90) }, run.State.StatusLog.Select(e => (e.PackageId, e.StatusId)));
	}

	/// <summary>
	/// Every seeded account's password is its user name followed by 123.
	/// </summary>
	static string[] Login(string user) => LogIn(user, user + "123");

	/// <summary>A seed day (days from today) as the app shows it (da-DK).</summary>
	static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd.MM.yyyy");
}
