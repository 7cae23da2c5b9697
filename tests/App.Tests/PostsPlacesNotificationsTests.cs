/*
 * Runs user-level scenarios against the one shared app and its server replacement, with each test
 * driving screens, pushes and taps through Host and then checking both the screen text and the
 * server's log. Most checks take a mark, the server log's length before an action, and then wait
 * for a matching line logged after that mark, so lines from earlier tests or earlier steps never
 * satisfy a check. Tests depend on each other's server-side state, such as posts 101 to 103 and
 * the thank and opt-out records, which is why DeclarationOrderer keeps them in declaration order.
 */
using System.Text.RegularExpressions;
using Android.StandIn;
using Selvavan.Antenno.Mobile.AndroidApp.Services;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Xunit;
using static App.Tests.Steps;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace App.Tests;

/// <summary>
/// Posts, places and pushes as a user meets them, on the one app of the test process against the
/// server replacement. The server delivers each post once per device, so these run in the order
/// written: Harbourside's posts come with the first push, the other pushes and actions use them.
/// </summary>
[Collection("app")]
[TestCaseOrderer("App.Tests.DeclarationOrderer", "App.Tests")]
public class PostsPlacesNotificationsTests
{
    /// <summary>
    /// The single fixture instance from the "app" collection, giving these tests the server log and
    /// the server's operator input.
    /// </summary>
    readonly AppFixture app;

    public PostsPlacesNotificationsTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Read afresh on every use, so expected log lines carry whatever profile id the app holds at
    /// that moment.
    /// </summary>
    static long Profile => BootStrapper.Resolve<IDeviceManager>().CurrentConfigProfile.ConfigProfileId;

    [Fact]
    public async Task New_posts_are_fetched_on_a_push_notified_and_listed()
    {
        // The place has to exist before the first push, because the three posts delivered for it
        // are the ones later tests open, thank, opt out of and delete.
        await AddPlace("Home", "10 Quay Street, Harbourside", -41.201, 174.902);
        Landing("placesTabButton");

        // With, say, 40 lines logged so far, ServerSaid skips those 40 and searches only the lines
        // from the 41st on.
        var mark = app.ServerLog.Length;
        Do(() => Host.Push(new Dictionary<string, string> { ["message"] = "NewNotificationAvailable" }));
        // Waits up to ten seconds for the server's delivery line before looking for the
        // notification, so the posts are fetched before it is opened.
        app.ServerSaid(mark, $"posts: 3 delivered to profile {Profile}");
        OpenNotification("You have 3 new posts.");

        var screen = Host.Screen();
        Assert.StartsWith("activity LandingActivity \"Posts\"", screen);
        Assert.Contains("Main Road resurfacing", screen);
        Assert.Contains("Summer concert in the park", screen);
        Assert.Contains("Water main flushing", screen);
        // Opening the summary notification should dismiss it.
        Assert.DoesNotContain("new posts", Host.Notifications());
    }

    [Fact]
    public async Task A_post_thanked_just_before_leaving_the_list_stays_thanked()
    {
        Landing("postsTabButton");
        var mark = app.ServerLog.Length;
        // The thank is tapped and the tab is left straight away, so the request may still be
        // running when the list goes.
        Host.Tap("thank_button", Row(Host.Screen(), "Water main flushing"));
        Do(() => Host.Tap("placesTabButton"));
        app.ServerSaid(mark, $"thank: profile {Profile} post 103");
        // Host.Wait has to report true before the local store is read.
        Assert.True(Host.Wait());
        // Checks the app's own stored copy of post 103, not only the server's log.
        Assert.True((await BootStrapper.Resolve<IAntennoRepository>().GetContentItemById(103)).IsThanked);
    }

    [Fact]
    public void A_system_post_push_refreshes_posts_and_its_copy_opens_the_post()
    {
        Landing("placesTabButton");
        var mark = app.ServerLog.Length;
        // The ContentItemId of 101 ties the push to the Main Road post, so opening its
        // notification goes to that post's screen.
        Do(() => Host.Push(new Dictionary<string, string> { ["message"] = "NewNotificationAvailableSystem", ["ContentItemId"] = "101" },
            "Harbourside City Council", "Main Road closes on Monday"));
        // This push leads to a request for undelivered posts rather than a delivery count.
        app.ServerSaid(mark, $"GET /api/profile/{Profile}/contentitems/undelivered");
        OpenNotification("Main Road closes on Monday");
        Assert.Contains("contentItemDetailTitle TextView \"Main Road resurfacing\"", Host.Screen());
    }

    [Fact]
    public void Missed_messages_make_the_app_ask_the_server_for_posts()
    {
        // The posts of the place are fetched already: nothing new, so nothing to notify.
        var mark = app.ServerLog.Length;
        Host.DeletedMessages();
        // Every post was already delivered to this device, so the server reports zero.
        app.ServerSaid(mark, $"posts: 0 delivered to profile {Profile}");
        Assert.DoesNotContain("post:", Host.Notifications());
    }

    [Fact]
    public void A_post_is_opened_thanked_shared_opted_out_and_deleted()
    {
        Landing("postsTabButton");
        Do(() => Host.Push(new Dictionary<string, string> { ["message"] = "NewNotificationAvailableSystem", ["ContentItemId"] = "101" },
            "Harbourside City Council", "Resurfacing starts on Monday"));
        // The notification is shown while the posts list is open.
        Assert.Contains("Resurfacing starts on Monday", Host.Notifications());

        var mark = app.ServerLog.Length;
        Do(() => Host.Tap("contentItemsRecyclerView", Row(Host.Screen(), "Main Road resurfacing")));
        Assert.StartsWith("activity ContentItemDetailActivity \"Roads & Transport\"", Host.Screen());
        // Opening the post from the list logs a view and, as the next check shows, clears its
        // notification.
        app.ServerSaid(mark, "VIEW ContentItem 101");
        Assert.DoesNotContain("Resurfacing starts on Monday", Host.Notifications());

        Do(() => Host.Tap("contentItemDetailThankButton"));
        app.ServerSaid(mark, $"thank: profile {Profile} post 101");
        Do(() => Host.Tap("contentItemDetailUnthankButton"));
        app.ServerSaid(mark, $"unthank: profile {Profile} post 101");
        Do(() => Host.Tap("contentItemDetailShareButton"));
        app.ServerSaid(mark, $"share: profile {Profile} post 101");
        Assert.True(Printed("action.SEND") && Printed("android.intent.extra.TEXT=https://harbourside.example/news/101"));

        // Not at this post's place, from the post's screen.
        Do(() => Host.Tap("contentItemDetailOptOutButton"));
        // Option 0 in the opt-out picker means this post's place; option 1, used below, means
        // everywhere for the profile.
        Do(() => Host.Pick(0));
        app.ServerSaid(mark, "topic 11 (post 101)");
        app.ServerSaid(mark, "TOPIC_OPT_OUT_DETAIL_PLACE ContentItem 101");

        // Nowhere, from the list.
        var screen = Host.Screen();
        // Opting out of topic 11 takes the Main Road post off the list.
        Assert.DoesNotContain("Main Road resurfacing", screen);
        Do(() => Host.Tap("opt_out_button", Row(screen, "Summer concert in the park")));
        Do(() => Host.Pick(1));
        app.ServerSaid(mark, $"exclude: profile {Profile} topic 12 (post 102)");
        app.ServerSaid(mark, "TOPIC_OPT_OUT_LIST_PROFILE ContentItem 102");

        Do(() => Host.Tap("contentItemsRecyclerView", Row(Host.Screen(), "Water main flushing")));
        Do(() => Host.Tap("contentItemDetailDeleteButton"));
        app.ServerSaid(mark, "DELETE ContentItem 103");
        Assert.True(Printed("snackbar: Post deleted"));
        Assert.DoesNotContain("Water main flushing", Host.Screen());
    }

    [Fact]
    public async Task A_report_response_push_is_saved_acknowledged_and_opens_the_report()
    {
        var report = BootStrapper.Resolve<IReportViewModel>();
        // The report view model is loaded, given the server's issue types, and then filled in
        // type, location and detail order before submitting.
        await report.LoadViewModelData(null);
        report.IssueReportTypes = await BootStrapper.Resolve<IIssueReportManager>().GetAndSaveIssueReportTypes();
        report.PopulateIssueReportType("Roads", "Pothole");
        report.PopulateLocationDetail("10 Quay Street, Harbourside", -41.201, 174.902, -41.201, 174.902, 0, LocationSource.EnteredAddress);
        report.PopulateDetail("Deep pothole outside number 10", "Sam", "021 555 0100", "sam@example.com");
        // InitialSubmit must succeed before CompleteSubmission; afterwards the report carries the
        // code the server uses for it.
        Assert.True(await report.InitialSubmit());
        await report.CompleteSubmission();
        var code = report.IssueReport.AntennoReportCode;

        var mark = app.ServerLog.Length;
        // The operator line is "respond", the report code, then the title and message separated by
        // " | ".
        app.Operator($"respond {code} Pothole filled | Our crew filled the pothole today.");
        app.ServerSaid(mark, $"to report {code}");
        // A log line holding "response 7" yields "7", which becomes the push's
        // IssueReportResponseId.
        var responseId = Regex.Match(app.ServerLog.Skip(mark).First(l => l.Contains($"to report {code}")), @"response (\d+)").Groups[1].Value;
        Landing("postsTabButton");
        Do(() => Host.Push(new Dictionary<string, string>
        {
            ["message"] = "NewIssueReportResponseAvailable", ["IssueReportResponseId"] = responseId,
            ["IssueReportId"] = report.IssueReport.ServerId.ToString(), ["AntennoReportCode"] = code,
            ["ResponseTimeProviderTZ"] = DateTime.Now.ToString("s"), ["ResponseTitle"] = "Pothole filled",
            ["ResponseAlertMessage"] = "Your pothole report has a response", ["ResponseMessage"] = "Our crew filled the pothole today.",
        }));
        // The app acknowledges the response to the server on receiving the push.
        app.ServerSaid(mark, "issueReportsResponse/received");
        OpenNotification("Your pothole report has a response");
        Assert.StartsWith("activity SubmittedReportActivity", Host.Screen());
    }

    [Fact]
    public void A_new_messaging_token_is_kept_and_sent_to_the_server()
    {
        var mark = app.ServerLog.Length;
        Do(() => Host.NewToken());
        // The token is read after Do returns, so it is the one the app stored from the new-token
        // event.
        var token = BootStrapper.Resolve<IDeviceManager>().CurrentDevice.GcmToken;
        app.ServerSaid(mark, $"messaging token {token}");
    }

    [Fact]
    public void A_place_is_added_through_the_address_list_renamed_and_deleted()
    {
        Landing("placesTabButton");
        Do(() => Host.Tap("addPlaceFloatingActionButton"));
        // Saving an empty form shows only the nickname error.
        TapSave();
        Assert.Contains("error=\"A nickname must be entered\"", Host.Screen());

        Do(() => Host.Type("placeNameEditText", "Cabin"));
        // Typing "Ridge" without picking a suggestion leaves no chosen address, so the address
        // error appears next.
        Do(() => Host.Type("addressAutoCompleteText", "Ridge"));
        TapSave();
        var screen = Host.Screen();
        Assert.DoesNotContain("nickname", screen);
        Assert.Contains("error=\"A street address or place must be entered\"", screen);

        var mark = app.ServerLog.Length;
        Do(() => Host.Type("addressAutoCompleteText", "Ridge Road"));
        // Picks the first suggestion from the address list.
        Do(() => Host.Pick(0));
        TapSave();
        app.ServerSaid(mark, "added place");
        Assert.True(Printed("snackbar: New place added"));

        // The places list shows nicknames in capitals, so "Cabin" is found as "CABIN".
        Do(() => Host.Tap("placesRecyclerView", Row(Host.Screen(), "\"CABIN\"")));
        Assert.StartsWith("activity AddEditPlaceActivity \"Edit place\"", Host.Screen());
        Do(() => Host.Type("placeNameEditText", "Lodge"));
        TapSave();
        app.ServerSaid(mark, "to 'Lodge'");

        screen = Host.Screen();
        Assert.StartsWith("activity LandingActivity \"Places\"", screen);
        Do(() => Host.Tap("delete_button", Row(screen, "\"LODGE\"")));
        Assert.Contains("dialog \"Delete 'Lodge'?\"", Host.Screen());
        // Taps the dialog's confirming button.
        Do(() => Host.Tap("positive"));
        app.ServerSaid(mark, "deleted place");
        Assert.DoesNotContain("LODGE", Host.Screen());
    }

    // ---- as a user ----

    // The place screen drops a save within half a second of the last one, as a double tap.
    static void TapSave()
    {
        // 600 ms is longer than the half-second window, so this save is never dropped as a repeat.
        Thread.Sleep(600);
        Do(() => Host.Menu("menu_action_save_place"));
    }

    static void OpenNotification(string text)
    {
        // Each notification line starts with its id followed by a colon, and that id is parsed and
        // opened.
        var line = Host.Notifications().Split('\n').FirstOrDefault(l => l.Contains(text));
        Assert.True(line != null, $"no notification shows {text}:\n{Host.Notifications()}");
        Do(() => Host.Open(int.Parse(line.Split(':')[0])));
    }

}

/// <summary>Runs a class's tests in the order they are written.</summary>
public class DeclarationOrderer : ITestCaseOrderer
{
    /// <summary>
    /// Method metadata tokens rise in declaration order within a class, so sorting by them runs the
    /// tests as written, which the delivered-once state needs.
    /// </summary>
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
        testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
}
