/*
 * Checks the input rules of the place and report view models and how the app reacts when web calls
 * fail. A refused token leads to registering again and one retry. An unreachable server throws,
 * turns the device offline and makes a place rename report failure. The view models come from
 * BootStrapper and are validated field by field, where an empty error string means the input
 * passed.
 */
using System.Net;
using System.Net.Sockets;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.ViewModels;
using Xunit;

namespace App.Tests;

/// <summary>The rules and error paths the jobs rest on: input checks and the web calls' failures.</summary>
[Collection("app")]
public class RulesTests
{
    readonly AppFixture _app;

    public RulesTests(AppFixture app) => _app = app;

    [Fact]
    public async Task A_place_needs_a_short_nickname_and_an_address_chosen_from_the_list()
    {
        var place = BootStrapper.Resolve<IAddEditPlaceViewModel>();
        await place.LoadViewModelData(0);

        // Each helper sets one field, runs its validation and returns the error text, empty when
        // the input passes.
        string NameError(string name) { place.PopulatePlaceName(name); place.ValidatePlaceName(); return place.PlaceNameError; }
        string AddressError(string address, double? lat, double? lng) { place.PopulateAddressDetail(address, lat, lng, "x"); place.ValidateAddressDetail(); return place.AddressTextError; }

        // Whitespace alone counts as no nickname; 20 characters pass and 21 fail.
        Assert.Equal("A nickname must be entered", NameError("  "));
        Assert.Equal("The nickname must be less than 20 characters", NameError(new string('n', 21)));
        Assert.Equal(string.Empty, NameError(new string('n', 20)));
        // The address limit is 200 characters; null coordinates mean the text was typed rather
        // than chosen from the list, and a latitude of 91 is outside the ±90 range.
        Assert.Equal("A street address or place must be entered", AddressError("", 1, 1));
        Assert.Equal("The street address or place must be less than 200 characters", AddressError(new string('a', 201), 1, 1));
        Assert.Equal("You must choose an address or place from the list", AddressError("12 Harbour View Road", null, null));
        Assert.Equal("This address has invalid coordinates", AddressError("12 Harbour View Road", 91, 174.9));
        Assert.Equal(string.Empty, AddressError("12 Harbour View Road", -41.2, 174.9));
    }

    [Fact]
    public async Task A_report_needs_a_description_a_name_and_a_phone_within_their_limits_and_at_most_three_photos()
    {
        var report = BootStrapper.Resolve<IReportViewModel>().Clone();
        await report.LoadViewModelData(null);

        // Sets all four detail fields at once and returns the validation result.
        bool Details(string description, string name, string phone, string email) { report.PopulateDetail(description, name, phone, email); return report.ValidateReportDetail(); }

        Assert.True(Details("Pothole", "Sam", "021 555 0101", null));
        // Each failing call breaks one limit: a blank description, 1001 description characters, an
        // empty name, a 21-character phone, a 51-character email.
        Assert.False(Details(" ", "Sam", "021 555 0101", null));
        Assert.False(Details(new string('d', 1001), "Sam", "021 555 0101", null));
        Assert.False(Details("Pothole", "", "021 555 0101", null));
        Assert.False(Details("Pothole", "Sam", new string('0', 21), null));
        Assert.False(Details("Pothole", "Sam", "021 555 0101", new string('e', 51)));
        // The flag keeps the result of the last, failed validation.
        Assert.False(report.IsReportDetailsDataValid);

        // Four photos are one over the limit; three pass.
        report.PopulatePhotos(Enumerable.Range(0, 4).Select(i => new ReportPhotoViewModel { ImageURL = "file:///photo" + i }).ToList());
        Assert.False(report.ValidatePhotos());
        report.PopulatePhotos(Enumerable.Range(0, 3).Select(i => new ReportPhotoViewModel { ImageURL = "file:///photo" + i }).ToList());
        Assert.True(report.ValidatePhotos());
    }

    [Fact]
    public async Task A_refused_server_token_makes_the_app_register_again_and_retry_once()
    {
        var profile = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile;
        // A token the server replacement refuses, so the next call first gets 401.
        profile.ServerToken = "stale";
        var mark = _app.ServerLog.Length;

        var types = await BootStrapper.Resolve<IIssueReportService>().GetIssueReportTypes();

        Assert.NotNull(types);
        // Registering again replaced the token.
        Assert.NotEqual("stale", profile.ServerToken);
        var log = _app.ServerLog.Skip(mark).ToList();
        // FindIndex gives -1 for a missing line. The chained comparison needs refused to be at
        // least 0 and the others to come after it, so all three lines must be present, in that
        // order.
        var refused = log.FindIndex(l => l.Contains("/issueReports/reportTypes -> 401"));
        var registered = log.FindIndex(l => l.StartsWith("register: ") && l.Contains("(known"));
        var retried = log.FindIndex(l => l.Contains("/issueReports/reportTypes -> 200"));
        Assert.True(refused >= 0 && refused < registered && registered < retried, string.Join("\n", log));
    }

    [Fact]
    public async Task A_server_that_cannot_be_reached_puts_the_app_offline_and_a_rename_is_told_it_failed()
    {
        var placeId = await Steps.AddPlace("Hut", "1 Lonely Track, Nowhere", -45.0, 170.0);
        var deviceManager = BootStrapper.Resolve<IDeviceManager>();
        var profile = deviceManager.CurrentConfigProfile;
        var apiBaseUri = profile.ApiBaseUri;
        // Port 0 lets the system choose a free port; the listener is stopped at once so nothing
        // answers there and connections are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        profile.ApiBaseUri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api";
        listener.Stop();
        try
        {
            await Assert.ThrowsAsync<ApiConnectionException>(() => BootStrapper.Resolve<IIssueReportService>().GetIssueReportTypes());
            // The failed call also marks the device offline.
            Assert.False(deviceManager.IsOnline);

            var place = BootStrapper.Resolve<IAddEditPlaceViewModel>();
            await place.LoadViewModelData(placeId);
            place.PopulatePlaceName("Bivvy");
            string told = null;
            // SavePlace answers through its callbacks, and the failure callback sets told.
            place.SavePlace(ok => told = ok, fail => told = fail);
            Assert.Equal("Could not save changes", told);
        }
        finally
        {
            // Restores the address and online flag even when an assertion fails, since the other
            // tests use this same profile.
            profile.ApiBaseUri = apiBaseUri;
            deviceManager.IsOnline = true;
        }
    }
}
