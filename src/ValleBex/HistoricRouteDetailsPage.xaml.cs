/*
 * Shows one historic route's name and, on each appearance, loads that route's stops by its
 * ActualRouteID into the list view; the logout handler only pops this page.
 */
using ValleBex.Helper;
using ValleBex.Model;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using System;
using System.Collections.Generic;
namespace ValleBex;
public partial class HistoricRouteDetailsPage
{
	public List<HistoricRouteStop> RouteStops { get; set; }
	public HistoricRoute Route { get; set; }

	public HistoricRouteDetailsPage(HistoricRoute route)
	{
		InitializeComponent();
		Route = route;
		BindingContext = this;
		lblRouteName.Text = route.RouteRef;
        
        On<iOS>().SetUseSafeArea(true);
	}

	protected override async void OnAppearing()
	{
		// Runs every time the page appears, so stops are fetched again after returning from
		// another page.
		RouteStops = await RouteHelper.GetHistoricRouteStop(Route.ActualRouteID);
		RouteListView.ItemsSource = RouteStops;
	}

	async void OnLogout(object sender, EventArgs e)
	{
		// Only returns to the previous page on the navigation stack.
		await Navigation.PopAsync();
	}

}
