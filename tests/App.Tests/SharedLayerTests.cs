/*
 * Exercises the managers, services and repository resolved from BootStrapper against the server
 * replacement, reading its log to see what the app sent. The checks cover registration at
 * start-up, geo-IP parsing under a decimal-comma culture, adding a place, and fetching content
 * items for a profile. They also cover a draft report sent by the upload worker after its server
 * token went stale. Each test that needs a place adds its own before the work it checks.
 */
using System.Globalization;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.ViewModels;
using AndroidX.Work;
using Selvavan.Antenno.Mobile.AndroidApp.Workers;
using Xunit;
using static App.Tests.Steps;

namespace App.Tests;

/// <summary>The shared layer's jobs, through BootStrapper, against the server replacement.</summary>
[Collection("app")]
public class SharedLayerTests
{
    readonly AppFixture _app;

    public SharedLayerTests(AppFixture app) => _app = app;

    [Fact]
    public void Start_up_registers_the_device_with_its_messaging_token()
    {
        var deviceManager = BootStrapper.Resolve<IDeviceManager>();
        // A non-zero profile id and a messaging token show registration finished; the log must
        // also hold a token line ending with that same token.
        Assert.NotEqual(0, deviceManager.CurrentConfigProfile.ConfigProfileId);
        Assert.False(string.IsNullOrEmpty(deviceManager.CurrentDevice.GcmToken));
        Assert.Contains(_app.ServerLog, line => line.StartsWith("token: ") && line.EndsWith(deviceManager.CurrentDevice.GcmToken));
    }

    [Fact]
    public async Task The_geo_ip_position_is_read_alike_where_the_phone_writes_decimal_commas()
    {
        // German formatting writes decimals with commas; the expected position is the one a
        // culture-independent reading gives.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var position = await BootStrapper.Resolve<IGeoIPService>().GetSuggestedLocation();
        Assert.Equal((-41.205, 174.91), (position.Latitude, position.Longitude));
    }

    [Fact]
    public async Task An_added_place_gets_the_servers_id_and_is_kept_on_the_phone()
    {
        var placeId = await AddPlace("Shed", "9 Clocktower Square, Tussock Plains 7500, New Zealand", -43.4091, 172.1840);
        // The stored place has a non-zero id, and the server log shows the POST to the profile's
        // places path answered 200.
        Assert.NotEqual(0, placeId);
        Assert.Contains(_app.ServerLog, line => line.Contains("POST /api/profile/") && line.Contains("/places -> 200"));
    }

    [Fact]
    public async Task Posts_for_a_new_place_are_fetched_once()
    {
        await AddPlace("Farm", "34 Fern Gully Road, Tussock Plains 7500, New Zealand", -43.3870, 172.2193);
        var contentItems = BootStrapper.Resolve<IContentItemManager>();
        var profileId = BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ConfigProfileId;

        // The second call for the same profile must bring nothing new, while every item from the
        // first call is found in the phone's repository by its id.
        var first = await contentItems.GetAndSaveUndeliveredContentItemsByProfileId(profileId);
        var again = await contentItems.GetAndSaveUndeliveredContentItemsByProfileId(profileId);

        Assert.NotEmpty(first);
        Assert.Empty(again);
        var kept = await BootStrapper.Resolve<IAntennoRepository>().GetAllContentItems();
        Assert.All(first, item => Assert.Contains(kept, k => k.ContentItemId == item.ContentItemId));
    }

    [Fact]
    public async Task A_draft_report_is_sent_and_its_photo_uploaded_by_the_worker()
    {
        await AddPlace("Paddock", "150 Main Street, Tussock Plains 7500, New Zealand", -43.4165, 172.2262);
        // A small real JPEG under HOME for the report's photo, referenced through a file URL.
        var photo = Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid() + ".jpg");
        using (var bitmap = new SkiaSharp.SKBitmap(40, 30))
            File.WriteAllBytes(photo, bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 90).ToArray());

        var report = BootStrapper.Resolve<IReportViewModel>();
        await report.LoadViewModelData(null);
        report.IssueReportTypes = await BootStrapper.Resolve<IIssueReportManager>().GetAndSaveIssueReportTypes();
        // First throws if the fetched types lack this one.
        var type = report.IssueReportTypes.First(t => t.ReportType == "Stock on road");
        report.PopulateIssueReportType(type.ReportTypeCategory, type.ReportType);
        report.PopulatePhotos(new List<ReportPhotoViewModel> { new ReportPhotoViewModel { ImageURL = "file://" + photo } });
        report.PopulateLocationDetail("150 Main Street, Tussock Plains 7500, New Zealand", -43.4165, 172.2262, -43.4165, 172.2262, 0, LocationSource.SelectedOnMap);
        report.PopulateDetail("Sheep loose on the road", "Ann", "021 555 0101", "ann@example.org");
        // Save stores the report as a draft; its local id then reloads it to check the draft flag
        // before the first submit.
        Assert.True(await report.Save());

        var id = report.IssueReport.IssueReportId;
        await report.LoadViewModelData(id);
        Assert.True(report.IssueReport.IsDraft);
        Assert.True(await report.InitialSubmit());
        // A non-zero server id shows InitialSubmit created the report on the server.
        Assert.NotEqual(0, report.IssueReport.ServerId);

        // The server token went stale meanwhile: the upload registers again and sends the photo anew.
        BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ServerToken = "stale";
        // The worker receives the local report id as input data under LocalIssueReportId.
        var work = new OneTimeWorkRequest.Builder(typeof(UploadIssueReportListenableWorker))
            .SetInputData(new Data.Builder().PutString("LocalIssueReportId", id).Build()).Build();
        // Unique work named by TAG plus the local id with Keep, so queued work already under that
        // name stays instead of being replaced.
        WorkManager.GetInstance(Android.App.Application.Context).BeginUniqueWork(UploadIssueReportListenableWorker.TAG + id, ExistingWorkPolicy.Keep, work).Enqueue();
        Android.StandIn.Host.Wait();

        var code = report.IssueReport.AntennoReportCode;
        // The photo line for this code must not report 0 bytes, and the report line must count one
        // photo.
        Assert.Contains(_app.ServerLog, line => line.StartsWith($"photo: {code} ") && !line.Contains(" 0 bytes"));
        Assert.Contains(_app.ServerLog, line => line.StartsWith($"report: {code} complete with 1 photo(s)"));

        // A photo the server refuses (its report is gone there) fails the upload, not passes as sent.
        await Assert.ThrowsAnyAsync<Exception>(() => BootStrapper.Resolve<IIssueReportManager>().UploadFile(0, report.IssueReport.Photos[0], new MemoryStream(new byte[1])));
    }
}
