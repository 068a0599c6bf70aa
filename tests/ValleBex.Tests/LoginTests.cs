using Xunit;

namespace ValleBex.Tests;

public class LoginTests
{
	[Fact]
	public async Task A_driver_logs_in_after_a_wrong_password_and_sees_the_route_overview()
	{
		await using var run = await PhoneRun.StartAsync();

		var screen = run.Run(
			"type xUsernameEntry kurt", "type xPasswordEntry forkert", "tap xLoginButton", "ok",
			"type xPasswordEntry kurt123", "tap xLoginButton");

		Assert.Contains("? alert: Ugyldigt login", screen);
		Assert.Contains("== RouteOverviewPage", screen);
		Assert.Contains("\"Rute 11 Holbæk\"", screen);
	}
}
