using System.Text.RegularExpressions;
using Android.StandIn;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using SkiaSharp;
using Xunit;
using static App.Tests.Steps;

namespace App.Tests;

/// <summary>
/// Issue reports as a user makes them on the one app of the test process, against the server
/// replacement: the wizard, the council check, drafts, deleting, and the council's responses.
/// </summary>
[Collection("app")]
[TestCaseOrderer("App.Tests.DeclarationOrderer", "App.Tests")]
public class ReportsTests
{
    /// <summary>
    /// Id of the wizard's forward button, tapped on every step, sending included.
    /// </summary>
    const string Next = "reportProgressNextButton";
    readonly AppFixture app;

    public ReportsTests(AppFixture app) => this.app = app;

    [Fact]
    public async Task A_report_with_a_photo_is_sent_and_completed_on_the_server_with_the_photo()
    {
        await NewReport("Roads", "Pothole");
        Do(() => Host.Tap(Next));
        // Before any photo is added, the first photo's remove button is hidden.
        Assert.Contains("removeButtonOne TextView \"Remove\" (gone)", Host.Screen());
        Do(() => Host.Tap("addPhotoButton"));
        Do(() => Host.Pick(0));
        // The photo carries an EXIF position, which the location step then offers as the report
        // location, as the next assertion shows.
        Do(() => Host.Photo(JpegWithGps(-41.2052, 174.9098)));
        Do(() => Host.Tap(Next));
        Assert.Contains("(Using the photo location)", Host.Screen());

        // A map click replaces the photo position, and the screen then shows the address for the
        // clicked point.
        Do(() => Host.MapClick(-41.2036, 174.9055));
        Assert.Contains("\"48 Tui Street, Kowhai Bay, Harbourside 5010, New Zealand\"", Host.Screen());
        Do(() => Host.Tap(Next));
        Details("Deep pothole outside number 48");
        Do(() => Host.Tap(Next));
        // On the last step the forward button is labelled Send.
        Assert.Contains("reportProgressNextButton Button \"Send\"", Host.Screen());

        // Log length before sending, so both ServerSaid checks below only match lines from this
        // send.
        var mark = app.ServerLog.Length;
        Do(() => Host.Tap(Next));
        app.ServerSaid(mark, "Deep pothole outside number 48");
        // One photo on the server shows the EXIF-tagged JPEG was uploaded along with the report.
        app.ServerSaid(mark, "complete with 1 photo(s), sent to Harbourside City Council");
        Assert.Contains("Ref: R", Host.Screen());
    }

    [Fact]
    public async Task B_the_council_check_refuses_a_type_the_council_there_does_not_take()
    {
        await NewReport("Roads", "Streetlight out");
        Do(() => Host.Tap(Next));
        Do(() => Host.Tap(Next));
        // This point lies outside Harbourside, where the council check finds no council taking
        // this type.
        Do(() => Host.MapClick(-43.3870, 172.2193));

        var mark = app.ServerLog.Length;
        Do(() => Host.Tap(Next));
        // The logged check returns an empty list, and the app then shows the refusal dialog.
        app.ServerSaid(mark, "check: type 2 at (-43.387, 172.2193) -> []");
        Assert.Contains("dialog \"This report can't be sent\"", Host.Screen());
        // Confirming the dialog discards the report and returns to the landing screen.
        Do(() => Host.Tap("positive"));
        Assert.StartsWith("activity LandingActivity", Host.Screen());
        Assert.True(Printed("snackbar: Report discarded"));
    }

    [Fact]
    public async Task C_a_draft_saved_on_leaving_or_offline_reopens_where_it_was_and_is_sent_later()
    {
        await NewReport("Roads", "Pothole");
        Do(() => Host.Tap(Next));
        Do(() => Host.Tap(Next));
        Do(() => Host.MapClick(-41.2321, 174.9148));
        // Leaving the wizard part-way asks whether to keep the report, and confirming saves it as
        // a draft.
        Do(Host.Back);
        Do(() => Host.Tap("positive"));
        Assert.True(Printed("snackbar: Draft report saved"));
        Landing("reportsTabButton");
        Assert.Contains("addPlaceButton Button \"Add a place\" (gone)", Host.Screen());

        OpenReport("7 Mill Lane");
        // The draft reopens on step 3, the location step it was left on.
        Assert.Contains("\"Step 3 of 5\"", Host.Screen());
        Do(() => Host.Tap(Next));
        Details("Water leaking from the footpath");
        var deviceManager = BootStrapper.Resolve<IDeviceManager>();
        // The online flag is switched off directly, so Send shows the No connection dialog; the
        // report stays a draft and is reopened below with its description kept.
        deviceManager.IsOnline = false;
        Do(() => Host.Tap(Next));
        Assert.Contains("dialog \"No connection\"", Host.Screen());
        Do(() => Host.Tap("positive"));
        // Switched back on so the later send, and the tests after this one, run online.
        deviceManager.IsOnline = true;

        OpenReport("7 Mill Lane");
        Assert.Contains("\"Water leaking from the footpath\"", Host.Screen());
        // From the details step to the summary; the second tap sends.
        Do(() => Host.Tap(Next));
        var mark = app.ServerLog.Length;
        Do(() => Host.Tap(Next));
        app.ServerSaid(mark, "Water leaking from the footpath");
        // No photo was added to this draft, so the server completes it with none.
        app.ServerSaid(mark, "complete with 0 photo(s)");
    }

    [Fact]
    public async Task D_a_draft_and_a_sent_report_are_deleted()
    {
        // Both reports are set up through the view model: a saved draft, and a sent report whose
        // code identifies its row.
        var draft = await ReportThroughViewModel("220 Great South Way, Riverside, Harbourside 5011, New Zealand", -41.2368, 174.9201);
        await draft.Save();
        var code = await Sent("5 Kauri Place, Hillcrest Park, Harbourside 5012, New Zealand", -41.1712, 174.8833);
        Landing("reportsTabButton");

        // Row waits for the draft's row to appear and gives its index for the delete button.
        Do(() => Host.Tap("delete_report_button", Row(Host.Screen(), "220 Great South Way")));
        // A draft gets a confirmation saying it was never sent.
        Assert.Contains("You haven't sent this report yet. Are you sure you want to delete it?", Host.Screen());
        Do(() => Host.Tap("positive"));
        // Marked after the draft is deleted, so the server check covers only the sent report.
        var mark = app.ServerLog.Length;
        Do(() => Host.Tap("delete_report_button", Row(Host.Screen(), $"Ref: {code}")));
        Do(() => Host.Tap("positive"));
        app.ServerSaid(mark, $"report: {code} deleted");

        // Neither row is left in the list.
        var screen = Host.Screen();
        Assert.DoesNotContain("220 Great South Way", screen);
        Assert.DoesNotContain($"Ref: {code}", screen);
    }

    [Fact]
    public async Task E_a_councils_response_is_shown_on_the_report_and_marked_viewed()
    {
        var code = await Sent("62 Ridge Road, Hillcrest Park, Harbourside 5012, New Zealand", -41.1740, 174.8878);
        var mark = app.ServerLog.Length;
        // Has the server replacement post a council response to the sent report; the log line for
        // it carries the response id used below.
        app.Operator($"respond {code} Crew booked | A crew will fill the pothole on Monday.");
        app.ServerSaid(mark, $"to report {code}");
        // Takes the first log line after the mark that names the report and pulls the digits after
        // "response"; for a line holding "response 7", responseId is "7".
        var responseId = Regex.Match(app.ServerLog.Skip(mark).First(l => l.Contains($"to report {code}")), @"response (\d+)").Groups[1].Value;

        Landing("reportsTabButton");
        // Screen text of this report's card: the screen is split on "row " and the one piece
        // holding the code is kept, or an empty string while the list is still loading, so
        // Contains is just false then. SingleOrDefault throws if two pieces hold the code.
        string Card() => Host.Screen().Split("row ").SingleOrDefault(r => r.Contains($"Ref: {code}")) ?? "";
        // Polls for up to 10 seconds, letting the app settle before each read, until the card
        // counts the new response; the screen becomes the failure message.
        Assert.True(SpinWait.SpinUntil(() => Host.Wait() && Card().Contains("\"1 new response\""), TimeSpan.FromSeconds(10)), Host.Screen());
        OpenReport($"Ref: {code}");
        Assert.Contains("RESPONSES (1)", Host.Screen());
        // Page 1 of the pager holds the responses; showing it makes the app tell the server they
        // were viewed, logged with the profile id and the response id.
        Do(() => Host.Tap("submittedReportViewPager", 1));
        Assert.Contains("\"A crew will fill the pothole on Monday.\"", Host.Screen());
        app.ServerSaid(mark, $"viewed: profile {BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ConfigProfileId} responses [{responseId}]");

        Do(Host.Back);
        // Once viewed, the card drops "new" and reads "1 response".
        Assert.True(SpinWait.SpinUntil(() => Host.Wait() && Card().Contains("\"1 response\""), TimeSpan.FromSeconds(10)), Host.Screen());
    }

    [Fact]
    public async Task F_a_draft_whose_first_photo_is_gone_reopens_with_its_other_photo()
    {
        await NewReport("Roads", "Pothole");
        Do(() => Host.Tap(Next));
        // Two photos with the same position, each in its own file, so deleting the first leaves
        // the second intact.
        var photos = new[] { JpegWithGps(-41.2051, 174.8990), JpegWithGps(-41.2051, 174.8990) };
        foreach (var photo in photos)
        {
            Do(() => Host.Tap("addPhotoButton"));
            Do(() => Host.Pick(1));
            Do(() => Host.Photo(photo));
        }
        Do(() => Host.Tap(Next));
        Do(() => Host.MapClick(-41.2051, 174.8990));
        Do(Host.Back);
        Do(() => Host.Tap("positive"));
        // The first photo's file is removed after the draft is saved, so the draft now points at a
        // missing file.
        File.Delete(photos[0]);

        OpenReport("3 Pohutukawa Crescent");
        // Stepping back from the location step to the photo step shows which photos were reloaded.
        Do(() => Host.Tap("reportProgressBackButton"));
        var screen = Host.Screen();
        // The first remove button is visible (its line ends with no gone mark) and the second is
        // gone, so one photo came back: the surviving second one.
        Assert.Contains("removeButtonOne TextView \"Remove\"\n", screen);
        Assert.Contains("removeButtonTwo TextView \"Remove\" (gone)", screen);
        Do(Host.Back);
        // Leaves the wizard again, keeping the draft.
        Do(() => Host.Tap("positive"));
    }

    // ---- as a user ----

    // A place in Harbourside (its council's report types), the reports tab, a new report of TYPE.
    async Task NewReport(string category, string type)
    {
        // Adds the Depot place only when the phone lacks it, so a test running after another
        // reuses the same place and its council.
        if (!(await BootStrapper.Resolve<IAntennoRepository>().GetAllPlaces()).Any(p => p.PlaceName == "Depot"))
            await AddPlace("Depot", "12 Harbour View Road, Kowhai Bay, Harbourside 5010, New Zealand", -41.2012, 174.9021);
        Landing("reportsTabButton");
        // The add-report button stays disabled for a while after the tab loads. The regex only
        // matches "disabled" on the button's own line, since "." does not cross a newline; waits
        // up to 10 seconds.
        Assert.True(SpinWait.SpinUntil(() => Host.Wait() && !Regex.IsMatch(Host.Screen(), "addReportFloatingActionButton .*disabled"), TimeSpan.FromSeconds(10)), Host.Screen());

        Do(() => Host.Tap("addReportFloatingActionButton"));
        // Row 0 of the first list, then the category row and the type row, each found by its text.
        Do(() => Host.Tap("reportTypeRecyclerView", 0));
        Do(() => Host.Tap("reportCategoryListRecyclerView", Row(Host.Screen(), category)));
        Do(() => Host.Tap("reportTypesRecyclerView", Row(Host.Screen(), type)));
        // The chosen type is shown on the wizard's first step.
        Assert.Contains($"report_type_text_view TextView \"{type}\"", Host.Screen());
    }

    /// <summary>
    /// Fills the details step, leaving the email field empty.
    /// </summary>
    static void Details(string description)
    {
        Do(() => Host.Type("reportDetailDescriptionEditText", description));
        Do(() => Host.Type("reportDetailContactNameEditText", "Sam Tester"));
        Do(() => Host.Type("reportDetailContactPhoneEditText", "021 555 0101"));
    }

    static void OpenReport(string text)
    {
        // Landing reloads the reports tab, and Row waits until the report's row has appeared.
        Landing("reportsTabButton");
        Do(() => Host.Tap("reportsRecyclerView", Row(Host.Screen(), text)));
    }

    // ---- made ready beforehand ----

    static async Task<IReportViewModel> ReportThroughViewModel(string address, double lat, double lng)
    {
        // Builds a report without the screens: LoadViewModelData(null) starts a new one, and the
        // report types are fetched and stored before Roads/Pothole is picked by name.
        var report = BootStrapper.Resolve<IReportViewModel>();
        await report.LoadViewModelData(null);
        report.IssueReportTypes = await BootStrapper.Resolve<IIssueReportManager>().GetAndSaveIssueReportTypes();
        report.PopulateIssueReportType("Roads", "Pothole");
        report.PopulateLocationDetail(address, lat, lng, lat, lng, 0, LocationSource.EnteredAddress);
        report.PopulateDetail("Pothole at " + address, "Sam Tester", "021 555 0101", null);
        return report;
    }

    // A report sent and completed as the wizard and the upload worker do it; its report code.
    static async Task<string> Sent(string address, double lat, double lng)
    {
        // InitialSubmit must succeed before CompleteSubmission; the report code read afterwards is
        // what the reports list shows after "Ref:".
        var report = await ReportThroughViewModel(address, lat, lng);
        Assert.True(await report.InitialSubmit());
        await report.CompleteSubmission(true);
        return report.IssueReport.AntennoReportCode;
    }

    // A camera photo: a JPEG whose EXIF holds the GPS position LAT, LNG.
    static string JpegWithGps(double lat, double lng)
    {
        // A plain 320 by 240 sky-blue image, encoded as JPEG at quality 90, to carry the EXIF
        // block.
        using var bitmap = new SKBitmap(320, 240);
        bitmap.Erase(SKColors.SkyBlue);
        var jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();

        // TIFF header, IFD0 with the GPS IFD pointer, GPS IFD (refs and degrees/minutes/seconds).
        var tiff = new MemoryStream();
        var w = new BinaryWriter(tiff);
        // Little-endian TIFF header whose IFD0 starts at offset 8. IFD0's single LONG entry, tag
        // 0x8825, points at offset 26 (8 header + 2 count + 12 entry + 4 next-IFD bytes), where
        // the GPS IFD begins.
        w.Write("II*\0"u8); w.Write(8u);
        w.Write((ushort)1); w.Write((ushort)0x8825); w.Write((ushort)4); w.Write(1u); w.Write(26u); w.Write(0u);
        // Where the rationals start: 26 + 2 count bytes + 4 entries of 12 bytes + 4 next-IFD bytes
        // = 80. Latitude's three rationals sit at 80 and longitude's 24 bytes on, at 104.
        const uint values = 26 + 2 + 4 * 12 + 4;
        w.Write((ushort)4);
        // Tags 1 and 3 are two-byte ASCII refs held inside the entry's 4-byte value field; tags 2
        // and 4 are three RATIONALs stored at the offsets above. The hemisphere comes from the
        // sign and the numbers from the absolute value.
        w.Write((ushort)1); w.Write((ushort)2); w.Write(2u); w.Write(lat < 0 ? "S\0\0\0"u8 : "N\0\0\0"u8);
        w.Write((ushort)2); w.Write((ushort)5); w.Write(3u); w.Write(values);
        w.Write((ushort)3); w.Write((ushort)2); w.Write(2u); w.Write(lng < 0 ? "W\0\0\0"u8 : "E\0\0\0"u8);
        w.Write((ushort)4); w.Write((ushort)5); w.Write(3u); w.Write(values + 24);
        // A zero next-IFD offset ends the GPS IFD.
        w.Write(0u);
        foreach (var v in new[] { Math.Abs(lat), Math.Abs(lng) })
        {
            // Degrees, minutes and seconds as rationals, the seconds over 1000 to keep three
            // decimals. For 41.2052 that gives 41/1, then 12/1 (2472.312 % 60), then 18720/1000
            // (148338.72 % 60 = 18.72).
            w.Write((uint)v); w.Write(1u);
            w.Write((uint)(v * 60 % 60)); w.Write(1u);
            w.Write((uint)Math.Round(v * 3600 % 60 * 1000)); w.Write(1000u);
        }
        // The APP1 payload starts with the Exif identifier; TIFF offsets count from the TIFF
        // header, so this prefix does not shift them.
        var exif = "Exif\0\0"u8.ToArray().Concat(tiff.ToArray()).ToArray();
        // APP1 marker plus a big-endian length that counts its own two bytes but not the marker:
        // the TIFF part is 128 bytes, the payload 134, so the length is 136.
        var segment = new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) };

        // A new file name under HOME for each photo, so a test can delete one file without
        // touching another.
        var path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), $"photo-{Guid.NewGuid()}.jpg");
        // The segment goes right after the two-byte start-of-image marker, ahead of the encoder's
        // own segments.
        File.WriteAllBytes(path, jpeg.Take(2).Concat(segment).Concat(exif).Concat(jpeg.Skip(2)).ToArray());
        return path;
    }
}
