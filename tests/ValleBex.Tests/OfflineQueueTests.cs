using Xunit;
using static ValleBex.Tests.PhoneRun;

namespace ValleBex.Tests;

/// <summary>Job 14: a delivery completed without network waits in App.FailedPackages; MainPage sends it when the
/// network returns. kurt delivers stop 1 of today's route 5001 (packages P100101, P100102) as "Leveret" with a
/// signature, and in one test stop 3 (P100301, P100303) too, with its own signature.</summary>
public class OfflineQueueTests
{
	/// <summary>
	/// The damage commands go in after both packages are scanned. The network drops just before
	/// btnComplete, so the completion is queued.
	/// </summary>
	static string[] DeliverOffline(params string[] damage) =>
		LogIn("kurt", "kurt123", new[] { "item RouteListView 0", "tap \"Jens Jensen\"", "tap btnCompleteDelivery",
			"tap scanBarcode", "scan P100101", "scan P100102" }
		.Concat(damage)
		.Concat(new[] { "back", "tap selectEvent", "item eventList 0", "back",
			"tap getSignature", "Ja", "draw MainSignaturePad 10,10 50,50 90,20", "type txtPrintedSignature Jens", "back",
			"network off", "tap btnComplete", "ok" })
		.ToArray());

	static async Task<PhoneRun> StartAsync(Func<Microsoft.AspNetCore.Http.HttpContext, bool> answer = null)
	{
		var run = await PhoneRun.StartAsync(answer);
		// 5 is the value a closed picklist leaves, so stops open without going through the
		// picklist first.
		run.State.Route(5001).LaveringsStatus = 5;
		return run;
	}

	[Fact]
	public async Task A_delivery_completed_offline_is_sent_when_the_network_returns_and_leaves_the_queue()
	{
		// the network flickers off and on while the first upload is under way: the queue is still sent once
		var flickers = 1;
		await using var run = await StartAsync(context =>
		{
			// Only the first UploadFile request toggles the network. Returning false lets the
			// request go on to the server.
			if (context.Request.Path.Value.Contains("UploadFile") && flickers-- > 0)
			{
				Microsoft.Maui.TextDevice.Phone.SetNetwork(false);
				Microsoft.Maui.TextDevice.Phone.SetNetwork(true);
			}
			return false;
		});

		var screen = run.Run(DeliverOffline().Concat(new[] { "tap btnGoBack", "ok", "tap \"Peter Nielsen\"", "tap btnCompleteDelivery",
			"tap scanBarcode", "scan P100301", "scan P100303", "back", "tap selectEvent", "item eventList 0", "back",
			"tap getSignature", "Ja", "draw MainSignaturePad 5,90 90,5", "type txtPrintedSignature Peter", "back",
			"tap btnComplete", "ok", "network on", "show" }).ToArray());

		var s = run.State;
		// Each package must appear exactly once. A second send started by the flicker would list
		// some of them twice.
		Assert.Equal(new[] { "P100101", "P100102", "P100301", "P100303" }, s.StatusLog.Where(e => e.StatusId == 20).Select(e => e.PackageId).OrderBy(id => id));
		Assert.Equal(new[] { "D1001", "D1003" }, s.Uploads.Select(u => u.DeliveryId).OrderBy(id => id));
		// A package ID that starts with P1001 belongs to D1001, and every other one to D1003. Each
		// event must carry its own delivery's upload URL.
		Assert.All(s.StatusLog, e => Assert.Equal(s.Uploads.Single(u => u.DeliveryId == (e.PackageId.StartsWith("P1001") ? "D1001" : "D1003")).Url, e.Url));
		// The two signatures are drawn differently, so equal files would mean one delivery sent
		// the other's signature.
		Assert.NotEqual(File.ReadAllBytes(s.Uploads[0].Path), File.ReadAllBytes(s.Uploads[1].Path));
		Assert.Empty(App.FailedPackages);
		Assert.StartsWith("== DeliveryPage", Tail(screen, "== "));
	}

	[Fact]
	public async Task A_queued_delivery_with_a_damaged_package_sends_80_for_it_and_19_for_the_others()
	{
		await using var run = await StartAsync();
		var photo = PhoneRun.Picture("defekt.jpg");

		// the first time the location is denied: the delivery stays in the queue until the next time
		var screen = run.Run(DeliverOffline("tap \"P100101\"", "Emb. defekt", photo)
			.Concat(new[] { "deny LocationWhenInUse", "network on", "OK", "allow LocationWhenInUse", "network off", "network on" }).ToArray());

		Assert.Contains("? alert: Adgang til lokation mangler", screen);
		var log = run.State.StatusLog;
		Assert.All(log.Where(e => e.PackageId == "P100101"), e => Assert.Equal(80, e.StatusId));
		Assert.Contains(log, e => e.PackageId == "P100101" && run.State.Uploads.Any(u => u.Url == e.Url && u.ImageType == "IMG"));
		// Only the package with the damage photo gets 80, and the other package of the same stop
		// gets 19.
		Assert.Equal(19, Assert.Single(log, e => e.PackageId == "P100102").StatusId);
		Assert.Empty(App.FailedPackages);
	}
}
