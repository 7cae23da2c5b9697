using Android.StandIn;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Xunit;

namespace App.Tests;

/// <summary>The start as the device program does it: the landing screen, its tabs and the More tab.</summary>
[Collection("app")]
public class StartUpTests
{
    readonly AppFixture app;

    public StartUpTests(AppFixture app) => this.app = app;

    static string Show(string tab)
    {
        Host.Tap(tab);
        Host.Wait();
        return Host.Screen();
    }

    [Fact]
    public void The_landing_screen_opens_each_tab_and_the_more_tab_shows_the_support_code()
    {
        Assert.Equal("LandingActivity", Host.Stack[0].GetType().Name);
        Assert.Contains("contentItemsRecyclerView", Show("postsTabButton"));
        Assert.Contains("placesRecyclerView", Show("placesTabButton"));
        Assert.Contains("reportsRecyclerView", Show("reportsTabButton"));

        var supportCode = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.SupportCode;
        Assert.Contains($"txtSupportCode TextView \"{supportCode}\"", Show("moreTabButton"));
        Host.Tap("btnCopySupportCode");
        Host.Wait();
        Assert.Contains("clipboard: " + supportCode, Host.Messages);
    }

    [Fact]
    public void A_phone_started_before_its_server_is_registered_by_the_background_worker()
    {
        // The fixture starts the phone first, lets its failed registration reach the worker, then
        // starts the server and taps nothing until the phone has registered.
        Assert.StartsWith("register: device", app.ServerLog[1]);
        Assert.Contains("(new", app.ServerLog[1]);
        Assert.NotEqual(0, BootStrapper.Resolve<IDeviceManager>().CurrentDevice.DeviceId);
    }
}
