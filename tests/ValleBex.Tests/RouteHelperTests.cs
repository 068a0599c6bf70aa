using ValleBex.Helper;
using ValleBex.Model;
using Xunit;

namespace ValleBex.Tests;

public class RouteHelperTests
{
	static RouteStop Package(string route, int stopNr, string name, string adr, double weight, double volume) => new RouteStop
	{
		RouteRef = route, Date = new DateTime(2026, 12, 10), StopNr = stopNr, DestName = name, DestAdr = adr, DestZip = "2100",
		ServiceCode = "PL", DeliveryID = $"D{stopNr}", Vægt = weight, Volumen = volume, Colli = 1
	};

	[Fact]
	public void BindCurrentRouteStopList_groups_a_routes_packages_into_stops_in_stop_order()
	{
		RouteHelper.AllRouteStops = new List<RouteStop>
		{
			Package("R1", 2, "Bo", "Vej 2", 1.5, 0.1),
			Package("R1", 1, "Anna", "Vej 1", 2, 0.2),
			Package("R1", 2, "Bo", "Vej 2", 3, 0.3),
			Package("R2", 1, "Carl", "Vej 3", 9, 0.9),
		};

		RouteHelper.BindCurrentRouteStopList(new Route { RouteRef = "R1", DeliveryDate = new DateTime(2026, 12, 10) });

		var stops = RouteHelper.CurrentRouteStopList;
		Assert.Equal(new[] { "Anna", "Bo" }, stops.Select(s => s.DestName));
		Assert.Equal(4.5, stops[1].TotalWeight);
		Assert.Equal(0.4, stops[1].TotalVolume, 6);
	}
}
