/*
 * Drives the app on the text device through the delivery flow of route 5001, checking both the
 * printed transcript and the test server's state. Each test starts a PhoneRun, usually through
 * Start, and feeds Run a script built from Open and the helpers Event, Scan, Sign and Pick. Run
 * returns everything printed as one string, and Tail cuts it to the part from a marker, so an
 * assertion sees only one page's last render. Every read of run.State in this file happens inside
 * run.State.Lock.
 */
using System.Text.RegularExpressions;
using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>Jobs 6, 7, 8, 10 and 12: the delivery page, its messages, completing a delivery, its event and comment.</summary>
public class DeliveryJobsTests
{
	/// <summary>The server with route 5001 (today's "Rute 11 Holbæk") past its picklist, so its stops open.</summary>
	static async Task<PhoneRun> Start(Func<Microsoft.AspNetCore.Http.HttpContext, bool> answer = null)
	{
		var run = await PhoneRun.StartAsync(answer);
		// The route is changed under the lock before any command runs, so the app's first fetch of
		// the route already sees the new status and the stops can be opened.
		lock (run.State.Lock) run.State.Route(5001)!.LaveringsStatus = 5;
		return run;
	}

	/// <summary>Log in as kurt, open today's route and tap the customer's stop, then the commands.</summary>
	static string[] Open(string customer, params string[] commands) =>
		LogIn("kurt", "kurt123", new[] { "item RouteListView 0", $"tap \"{customer}\"" }.Concat(commands).ToArray());

	/// <summary>
	/// Row indexes follow the selector's order, which the event selector test pins down: 0 is the
	/// first event listed and 2 the third.
	/// </summary>
	static string[] Event(int item) => new[] { "tap selectEvent", $"item eventList {item}", "tap btnGoBack" };
	/// <summary>
	/// Each barcode becomes one scan command before going back, so Scan("A", "B") yields four
	/// commands: the tap, two scans and the back.
	/// </summary>
	static string[] Scan(params string[] barcodes) => new[] { "tap scanBarcode" }.Concat(barcodes.Select(b => "scan " + b)).Append("tap btnGoBack").ToArray();
	/// <summary>
	/// The bare "Ja" answers the prompt that the tap raises; the draw command gives the pad one
	/// stroke and the typed name fills the printed-name field before back leaves the page.
	/// </summary>
	static string[] Sign(string name) => new[] { "tap getSignature", "Ja", "draw MainSignaturePad 1,1 20,20", $"type txtPrintedSignature {name}", "back" };
	/// <summary>
	/// The photo string answers the gallery picker that btnPickPhoto opens.
	/// </summary>
	static string[] Pick(string photo) => new[] { "tap takePictures", "tap btnPickPhoto", photo, "tap btnGoBack" };

	/// <summary>
	/// The list is copied inside the lock, in log order, so later comparisons work on a snapshot
	/// that the server cannot change mid-assertion.
	/// </summary>
	List<(string Package, int Status)> Statuses(PhoneRun run)
	{
		lock (run.State.Lock) return run.State.StatusLog.Select(e => (e.PackageId, e.StatusId)).ToList();
	}

	[Fact]
	public async Task Delivery_page_shows_the_stop_opens_the_map_once_after_the_messages_dials_and_sends_an_sms()
	{
		await using var run = await Start();
		// The service code is set before the stop is opened, so the delivery page renders with it.
		lock (run.State.Lock) run.State.Delivery("D1001")!.ServiceCode = "23";

		var screen = run.Run(Open("Jens Jensen",
			"tap xOpenGmapsBtn", "tap xComments", "back", "tap xOpenGmapsBtn",
			"tap \"Ring kunden op\"", "tap smsButton", "ok", "tap btnGoBack"));

		foreach (var seen in new[] { "xDestName: \"Jens Jensen\"", "xDestAddress: \"Algade 12\"", "xDestZipCity: \"4300 Holbæk\"",
			"\"Aftenlev., Opbæring\"", "\"Ring 30 min. før ankomst\"", "\"Hunden er venlig\"", "Label: \"KOLLI\"\nLabel: \"2\"",
			"\"60,50 kg\"", "\"2,10 m3\"", "[0] \"Sofa\"", "Label: \"STOP NR.\"\nLabel: \"1\"", "\"Levering - Ankommet terminal\"",
			"\"08:00 - 10:00\"", "xComments: \"Beskeder fra kontoret (1)\"", "* open tel:20112233", "smsButton: \"SMS sendt\" [disabled]" })
			Assert.Contains(seen, screen);
		// The map button is tapped once before and once after the messages page, and each tap must
		// print exactly one map line; a missing or extra open changes the count from 2.
		Assert.Equal(2, Regex.Matches(screen, @"\* map Jens Jensen").Count);
		Assert.Contains("Send SMS til kunden?", screen);
		// Assert.Single fails both when no SMS was logged and when the tap sent a second one.
		lock (run.State.Lock) Assert.Single(run.State.SmsLog, s => s.DeliveryID == "D1001" && s.To == "20112233");
		// The route list's last render, after going back, must carry an advising line.
		Assert.Contains("Advisering:", Tail(screen, "== RouteDetailsPage"));
	}

	[Fact]
	public async Task Calling_records_the_advising_time_only_for_a_shop_stop_and_a_new_message_shows()
	{
		await using var run = await Start();

		// The first stop is called and left, then the second stop is opened and called; only the
		// second dial is checked by number, and it must appear exactly once.
		var screen = run.Run(Open("Jens Jensen", "tap \"Ring kunden op\"", "tap btnGoBack",
			"tap \"Møbelhuset Holbæk\"", "tap \"Ring kunden op\""));

		Assert.Contains("xComments: \"Ny besked fra kontoret\"", screen);
		Assert.Single(Regex.Matches(screen, @"\* open tel:59431122"));
		lock (run.State.Lock)
		{
			// AdviseringSendt stays at DateTime.MinValue for the first stop even though it was
			// called, while the second stop's value is set.
			Assert.Equal(DateTime.MinValue, run.State.Delivery("D1001")!.AdviseringSendt);
			Assert.NotEqual(DateTime.MinValue, run.State.Delivery("D1002")!.AdviseringSendt);
		}
	}

	[Fact]
	public async Task Messages_show_the_offices_and_a_written_one_is_sent_and_listed_and_one_the_server_refuses_is_kept()
	{
		// FailOnce makes the first WriteComment request fail, so the first tap on btnAddComment
		// ends in the error alert and the second, after ok, sends the same text.
		await using var run = await Start(FailOnce("WriteComment"));
		// The password holds &, + and #, characters with meaning in URLs, so the login below only
		// succeeds if it is carried unchanged.
		lock (run.State.Lock) run.State.UserByName("kurt")!.Password = "k&rt+1#2";

		var screen = run.Run(LogIn("kurt", "k&rt+1#2", "item RouteListView 0", "tap \"Jens Jensen\"",
			"tap xComments", "type txtNewComment Jeg er der om 10 min", "tap btnAddComment", "ok", "tap btnAddComment", "back"));

		Assert.Contains("? alert: Fejl / Beskeden blev ikke sendt", screen);
		Assert.Contains("\"Kontoret\" | \"Husk at tage emballagen med retur.\"", screen);
		// The sent message must be row 0 of the comments page's last render.
		Assert.Matches("\\[0\\] .*\"kurt\" \\| \"Jeg er der om 10 min\"", Tail(screen, "== CommentsPage"));
		// The office's message plus the one sent give the count of 2 shown on the delivery page.
		Assert.Contains("xComments: \"Beskeder fra kontoret (2)\"", Tail(screen, "== DeliveryPage"));
		// Exactly one stored message: the refused attempt must not have been stored too.
		lock (run.State.Lock)
			Assert.Single(run.State.Messages, m => !m.FromOffice && m.DeliveryID == "D1001" && m.Comment == "Jeg er der om 10 min");
	}

	[Fact]
	public async Task Completing_a_delivery_refuses_a_missing_signature_keeps_its_data_when_the_network_drops_then_sends_20_for_each_package()
	{
		// The first UploadFile request fails and drops the network, so the second completion
		// attempt meets the offline alert and the third, after "network on", succeeds.
		await using var run = await Start(FailOnce("UploadFile", networkDrops: true));

		// Script order: complete with no signature (refused), sign, complete (upload fails,
		// network drops), network back on, complete again.
		var screen = run.Run(Open("Jens Jensen", new[] { "tap btnCompleteDelivery" }
			.Concat(Event(0)).Concat(Scan("P100101", "P100102"))
			.Concat(new[] { "tap btnComplete", "ok", "ok" }).Concat(Sign("Jens"))
			.Concat(new[] { "tap btnComplete", "ok", "ok", "network on", "tap btnComplete", "ok", "tap btnGoBack" }).ToArray()));

		Assert.Contains("Manglende data / Indhent venligst kundens underskrift.", screen);
		Assert.Contains("? alert: Ingen netværksforbindelse", screen);
		// The completion page's last render comes before the successful send, so its marks reflect
		// what was gathered.
		var beforeSending = Tail(screen, "== DeliveryCompletionPage");
		foreach (var mark in new[] { "imgScanBarcodes", "imgSelectEvent", "imgSignature" })
			Assert.Contains($"{mark}: approved_circle", beforeSending);
		Assert.Contains("imgTakePhotos: not_approved_circle", beforeSending);
		// The full-list equality proves one status 20 per scanned package, with nothing sent by
		// the failed attempt and nothing repeated by the retry.
		Assert.Equal(new[] { ("P100101", 20), ("P100102", 20) }, Statuses(run));
		// Only one signature upload reaches the server although completion was tried three times.
		lock (run.State.Lock) Assert.Single(run.State.Uploads, u => u.DeliveryId == "D1001" && u.ImageType == "SIG");
		// Back on the route list, stop "1" must show the approved mark.
		Assert.Matches("\\[0\\] \"1\" .*approved_circle", Tail(screen, "== RouteDetailsPage"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)] // with neither photos nor a signature, the status goes out on its own
	public async Task A_package_marked_damaged_sends_80_with_its_photo_and_19_instead_of_20_for_the_scanned_ones(bool signed)
	{
		await using var run = await Start();
		// Setting RequireSignature on status 20 before the app loads the statuses decides whether
		// the signature step is needed; the false case runs with no Sign commands.
		lock (run.State.Lock) run.State.Statuses.First(s => s.ID == 20).RequireSignature = signed;

		// Tapping a scanned package opens the damage choice: the reason, a picture, then back and
		// ok confirm it.
		run.Run(Open("Peter Nielsen", new[] { "tap btnCompleteDelivery" }.Concat(Event(0))
			.Concat(new[] { "tap scanBarcode", "scan P100301", "scan P100303", "tap \"P100301\"", "Emb. defekt", PhoneRun.Picture(), "tap btnGoBack", "ok" })
			.Concat(signed ? Sign("Peter") : Array.Empty<string>()).Concat(new[] { "tap btnComplete", "ok" }).ToArray()));

		// The damage status comes first, and every scanned package, the damaged one included, gets
		// 19 in place of 20.
		Assert.Equal(new[] { ("P100301", 80), ("P100301", 19), ("P100303", 19) }, Statuses(run));
		lock (run.State.Lock)
		{
			var damage = run.State.StatusLog.First();
			// The damage entry is the first in the log, and its Url must match the picture upload,
			// which ties the photo to the status.
			Assert.Contains(run.State.Uploads, u => u.ImageType == "IMG" && u.Url == damage.Url);
		}
	}

	[Fact]
	public async Task Udfoer_refuses_what_the_event_requires_and_lacks_photos_by_count_comment_and_barcode()
	{
		await using var run = await Start();
		// This 640-wide picture is reused for every gallery pick; the damage photo later is a
		// default Picture, which the size check at the end expects to give a smaller file.
		var photo = PhoneRun.Picture(width: 640);

		// "Ikke hjemme": a photo, a comment, and a scanned barcode (gallery pictures carry no position)
		var screen = run.Run(Open("Hanne Sørensen", new[] { "tap btnCompleteDelivery" }.Concat(Event(2))
			.Append("tap btnComplete").Append("ok").Append("ok").Concat(Pick(photo))
			.Append("tap btnComplete").Append("ok").Append("ok").Append("tap getComment").Append("type txtComment Ingen hjemme").Append("back")
			.Append("tap btnComplete").Append("ok").Append("ok").Concat(Scan("P100401"))
			.Append("tap btnComplete").Append("ok").Append("tap btnGoBack")
			// "Sat u/kvittering" takes the sender's number of photos: 2 for Jens Jensen, none for the shop
			.Append("tap \"Jens Jensen\"").Append("tap btnCompleteDelivery").Concat(Event(1)).Concat(Scan("P100101")).Append("ok").Concat(Pick(photo))
			.Append("tap btnComplete").Append("ok").Append("ok").Concat(Pick(photo)).Append("tap btnComplete").Append("ok").Append("tap btnGoBack")
			// the shop, its package damaged (a smaller picture of the same name), with no position and the location first denied
			.Append("tap \"Møbelhuset Holbæk\"").Append("tap btnCompleteDelivery").Concat(Event(1))
			.Concat(new[] { "tap scanBarcode", "scan P100201", "tap \"P100201\"#2", "Emb. defekt", PhoneRun.Picture(), "tap btnGoBack" })
			.Concat(new[] { "location none", "deny LocationWhenInUse", "tap btnComplete", "ok", "ok", "Ok", "allow LocationWhenInUse" })
			.Concat(new[] { "tap takePictures", "tap btnGoBack", "tap btnComplete", "ok" }).ToArray()));

		// Each alert below comes from one refused btnComplete tap; the second photo-count alert
		// asks for 2 where the first asked for 1.
		Assert.Contains("Manglende billeder / Tag venligst mindst 1 billede(r) af leveringen.", screen);
		Assert.Contains("Manglende data / Indtast venligst en kommentar.", screen);
		Assert.Contains("Manglende data / Skan venligst pakkens stregkode", screen);
		Assert.Contains("Manglende billeder / Tag venligst mindst 2 billede(r) af leveringen.", screen);
		Assert.Contains("? alert: Adgang til lokation mangler", screen);
		// The log follows the three stops in script order: one entry for the first stop, two for
		// the second, then the shop's damage status before its 25.
		Assert.Equal(new[] { ("P100401", 30), ("P100101", 25), ("P100101", 25), ("P100201", 80), ("P100201", 25) }, Statuses(run));
		lock (run.State.Lock)
		{
			// The comment typed on the first stop travels with its status.
			Assert.Equal("Ingen hjemme", run.State.StatusLog[0].Comment);
			var pictures = run.State.Uploads.Where(u => u.ImageType == "IMG").ToList();
			// Four pictures: one for the first stop, two for the second and the damage photo of
			// the third.
			Assert.Equal(4, pictures.Count);
			// pictures[3] is the damage photo and pictures[0] the first 640-wide pick; the damage
			// file must be the smaller one.
			Assert.True(new FileInfo(pictures[3].Path).Length < new FileInfo(pictures[0].Path).Length);
		}
	}

	[Fact]
	public async Task Leaving_with_data_asks_first_and_without_network_the_delivery_waits_in_the_queue()
	{
		await using var run = await Start();

		// Leaving with nothing gathered must not ask; with an event chosen, "Annullér" keeps the
		// page and the second answer ok lets it go; the last completion runs with the network off.
		var screen = run.Run(Open("Jens Jensen", new[] { "tap btnCompleteDelivery", "tap btnGoBack", "tap btnCompleteDelivery" }
			.Concat(Event(0)).Concat(new[] { "tap btnGoBack", "Annullér", "tap btnGoBack", "ok", "tap btnCompleteDelivery" })
			.Concat(Event(0)).Concat(Scan("P100101", "P100102")).Concat(Sign("Jens"))
			.Concat(new[] { "network off", "tap btnComplete", "ok" }).ToArray()));

		// Exactly two prompts: the first leave, with no data, adds none.
		Assert.Equal(2, Regex.Matches(screen, @"\? alert: Slet data\?").Count);
		// After the offline completion the app ends on the delivery page rather than the route
		// list.
		Assert.StartsWith("== DeliveryPage", Tail(screen, "== "));
		Assert.Empty(Statuses(run));
		// With no network the delivery is held in App.FailedPackages with its chosen event instead
		// of reaching the server, as the empty status log above shows.
		var queued = Assert.Single(App.FailedPackages);
		Assert.Equal(("D1001", 20L), (queued.RouteStop.DeliveryID, queued.SelectedEvent.ID));
	}

	[Fact]
	public async Task The_event_selector_shows_the_apps_events_and_marks_the_chosen_one()
	{
		await using var run = await Start();

		// Row 2 is chosen first and row 0 second, so only the last choice may stay marked when the
		// selector is reopened.
		var screen = run.Run(Open("Jens Jensen", "tap btnCompleteDelivery", "tap selectEvent", "item eventList 2", "item eventList 0",
			"tap btnGoBack", "tap selectEvent"));

		// On first opening, none of the five events is marked.
		Assert.Contains("[0] \"Leveret\" | not_approved_circle\n  [1] \"Sat u/kvittering\" | not_approved_circle\n  [2] \"Ikke hjemme\" | not_approved_circle\n"
			+ "  [3] \"Afhentet\" | not_approved_circle\n  [4] \"Emb. defekt\" | not_approved_circle\n", screen);
		Assert.Contains("imgSelectEvent: approved_circle", screen);
		var reopened = Tail(screen, "== EventSelectorPage");
		Assert.Contains("[0] \"Leveret\" | approved_circle", reopened);
		Assert.Contains("[2] \"Ikke hjemme\" | not_approved_circle", reopened);
	}

	[Fact]
	public async Task The_comment_comes_back_to_the_delivery()
	{
		await using var run = await Start();

		var screen = run.Run(Open("Jens Jensen", "tap btnCompleteDelivery", "tap getComment", "type txtComment Stillet i carporten",
			"tap btnGoBack", "tap getComment"));

		Assert.Contains("imgComment: approved_circle", screen);
		// The last render of the comment page, opened a second time, must show the text typed the
		// first time.
		Assert.Contains("txtComment: \"Stillet i carporten\"", Tail(screen, "== CommentPage"));
	}
}
