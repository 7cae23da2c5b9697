using System.Text.RegularExpressions;
using Android.StandIn;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Xunit;

namespace App.Tests;

/// <summary>What the tests do on the app as a user or the phone would, shared by the test classes.</summary>
public static class Steps
{
    public static void Do(Action action)
    {
        action();
        Assert.True(Host.Wait(), "the app did not settle");
    }

    // Back to the landing screen, then onto a tab (through another, so the tab loads afresh).
    public static void Landing(string tabButton)
    {
        for (var i = 0; i < 10 && !Host.Screen().StartsWith("activity LandingActivity"); i++)
            Do(Host.Back);
        Do(() => Host.Tap(tabButton == "moreTabButton" ? "placesTabButton" : "moreTabButton"));
        Do(() => Host.Tap(tabButton));
    }

    // The list row whose text holds TEXT, once the list shows it (it loads in the background).
    public static int Row(string screen, string text)
    {
        if (!screen.Contains(text) && SpinWait.SpinUntil(() => Host.Screen().Contains(text), TimeSpan.FromSeconds(10)))
            screen = Host.Screen();
        var rows = Regex.Split(screen, @"\n\s*row \d+:").Skip(1).ToList();
        var row = rows.FindIndex(r => r.Contains(text));
        Assert.True(row >= 0, $"no row shows {text}:\n{screen}");
        return row;
    }

    // Whether the stand-in printed a line holding TEXT (toasts, snackbars, intents to other apps).
    public static bool Printed(string text)
    {
        while (true)
        {
            try { return Host.Messages.ToArray().Any(m => m.Contains(text)); }
            catch (ArgumentException) { }
        }
    }

    // A place added as the place screen's view model adds it; its id on the phone.
    public static async Task<long> AddPlace(string name, string address, double lat, double lng)
    {
        var viewModel = BootStrapper.Resolve<IAddEditPlaceViewModel>();
        await viewModel.LoadViewModelData(0);
        viewModel.PopulatePlaceName(name);
        viewModel.PopulateAddressDetail(address, lat, lng, "test-" + name);
        string result = null;
        viewModel.SavePlace(ok => result = ok, fail => result = fail);
        Assert.Equal("New place added", result);
        var places = await BootStrapper.Resolve<IAntennoRepository>().GetAllPlaces();
        return places.Single(p => p.PlaceName == name).PlaceId;
    }
}
