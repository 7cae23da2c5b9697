/*
 * Gathers the app's fixed values into nested classes: user-facing messages and prompts, date
 * format patterns, notification channel and intent names, tracking activity labels, validation
 * limits, and web API path pieces, timeouts and server message codes. Nothing here runs logic
 * except the WebApi default config URI, which reads one environment variable during WebApi's
 * static initialization. Several messages are composite format strings with a {0} slot. The
 * Messages group mixes const fields with plain static fields, which behave differently at compile
 * time.
 */
using System;
using System.Linq;
using comhub.Shared.Domain.Utilities;
using Selvavan.Antenno.Mobile.Shared.Types;
using Newtonsoft.Json.Linq;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.Shared.Utilities
{
    /// <summary>
    /// Being static, this class cannot be instantiated, and its values are reached as
    /// CommonConstants.Group.Name. The nested DateTime group hides System.DateTime everywhere
    /// inside this class, so code added here that needs the system type must write System.DateTime
    /// in full.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Entries containing {0} are composite format strings meant for string.Format. Passing one
        /// through string.Format with no argument throws FormatException, and showing it
        /// unformatted leaves the literal {0} in the text.
        /// </summary>
        public static class Messages
        {
            //Messages for general actions
            public const string FailAction_CouldNotSaveChanges = "Could not save changes";
            public const string FailAction_CouldNotDeleteItem = "Could not delete the item";
            public const string FailAction_CouldNotDeleteReport = "Could not delete the report";
            public const string FailAction_ContentItemThanked = "Unable to send a thank";
            public const string FailAction_ContentItemUnthanked = "Unable to cancel a thank";
            public const string FailAction_Error = "Error";
            //Custom error messages
            public const string Exception_CouldNotConnectToAPI = "Could not contact the Antenno server.";
            public const string Exception_UnexpectedException = "An error occurred";
            /// <summary>
            /// The embedded \n splits the message onto two lines wherever the view honors line
            /// breaks.
            /// </summary>
            public const string Exception_PlacePredictionButNotGetPlaceById = "Sorry, we can't determine precise coordinates for that place.\nPlease try another address nearby";
            //Validation Messages
            public const string ValidationError_AddressMandatory = "A street address or place must be entered";
            /// <summary>
            /// The limits of 200 here and 20 in the nickname text are written into the strings
            /// rather than formatted in, so changing a length check elsewhere does not update these
            /// texts.
            /// </summary>
            public const string ValidationError_AddressTooLong = "The street address or place must be less than 200 characters";
            public const string ValidationError_AddressMustChoose = "You must choose an address or place from the list";
            public const string ValidationError_AddressInvalidCoordinate = "This address has invalid coordinates";
            public const string ValidationError_PlaceNameMandatory = "A nickname must be entered";
            public const string ValidationError_PlaceNameTooLong = "The nickname must be less than 20 characters";
            public const string ValidationError_ReportTypeMandatory = "Report type must be selected";
            public const string ValidationError_TooManyReportPhotos = "Too many report photos.";
            public const string ValidationError_ReportLocationMandatory = "Report location must be entered";
            public const string ValidationError_ReportDescriptionMandatory = "Report description must be entered";
            /// <summary>
            /// Needs one argument, the character limit: formatting with 1000 gives "The description
            /// must be less than 1000 characters".
            /// </summary>
            public const string ValidationError_ReportDescriptionTooLong = "The description must be less than {0} characters";
            //Success messages
            public const string SuccessAction_ReportSubmitted = "Report sent";
            public const string SuccessAction_DraftReportSaved = "Draft report saved";
            public const string FailAction_ReportSubmitted = "There was a problem sending the report. Please open it and try again.";
            public const string SuccessAction_NewPlaceAdded = "New place added";
            public const string SuccessAction_RenamePlace = "Place name changed";
            public const string SuccessAction_Deleted = "Deleted";
            public const string SuccessAction_NotificationDeleted = "Post deleted";
            public const string SuccessAction_ContentItemThanked = "Thanked"; 
            public const string SuccessAction_ContentItemUnthanked = "'Thanks' removed"; 
            public const string SuccessAction_Done = "Done";
            //Warning messages
            public const string FailAction_Unsuccessful = "Unsuccessful";
            //YouHave(x)NewPosts
            public const string YouHaveNotification = "You have {0} new posts.";
            public const string GenericYouHavePosts = "You have new posts.";

            //No Places
            public const string NoPlacesForContentItem = "(Place was deleted)"; 


            //Report organisation
            public const string ReportStatusDraft = "Draft";
            public const string ReportStatusSent = "Sent";
            public const string DeleteDraftReportPrompt = "You haven't sent this report yet. Are you sure you want to delete it?";
            public const string DeleteSentReportPrompt = "Delete this report?";
            public const string SuccessAction_ReportDiscarded = "Report discarded";

            //Reporting Module
            public const string ReportCategorySelection_Title = "Choose a category";
            public const string ReportTypeSelection_Title = "Choose a report type";
            public const string AddReport_Title = "Add a report";
            public const string SelectReportType_Hint = "Select what the report is about";
            public const string ReportPhoto_SubTitle = "You don't have to provide these, but it really helps if you can.";
            public const string ReportPhoto_Title = "Photos";
            public const string ReportLocationInvalidTypeTitle = "This report can't be sent";
            /// <summary>
            /// The \n\n pair leaves a blank line between the two sentences, and
            /// ReportNotSentOfflineDetail below is built the same way.
            /// </summary>
            public const string ReportLocationInvalidTypeDetail = "The council at this location does not currently accept reports of this type from Antenno.\n\nThe report will be discarded.";
            public const string ReportNotSentOfflineTitle = "No connection";
            public const string ReportNotSentOfflineDetail = "There's no connection right now, so this report will be saved as a draft.\n\nYou can send it later when connected again.";

            /// <summary>
            /// From here on the fields are static rather than const. They are read at run time and
            /// can be reassigned, and they cannot appear where C# demands a constant, such as case
            /// labels, attribute arguments or default parameter values.
            /// </summary>
            public static string AddPhoto_Button_Title = "ADD A PHOTO";
            /// <summary>
            /// The count in this text is written in words, so it must be kept in step with
            /// Validations.ReportPhoto_MaxCount, which is 3.
            /// </summary>
            public static string AddPhoto_Hint = "You can add up to three photos";
            public static string ReportLocation_Title = "Location";
            public static string ReportLocation_Instructions = "Tap on the map or enter an address to confirm the report location.";
            public static string ReportLocation_UseCurrent = "USE CURRENT LOCATION";
            public static string ReportLocation_AddressPlaceHolder_EnterAddress = "Enter an address";
            /// <summary>
            /// The bracketed placeholders name where the report location came from: photo, device,
            /// map, or none available. MapLocation_WithoutBrackets below holds the map wording with
            /// no brackets.
            /// </summary>
            public static string ReportLocation_AddressPlaceHolder_PhotoLocation = "(Using the photo location)";
            public static string ReportLocation_AddressPlaceHolder_DeviceLocation = "(Using your current location)";
            public static string ReportLocation_AddressPlaceHolder_MapLocation = "(Using location from the map)";
            public static string ReportLocation_AddressPlaceHolder_MapLocation_WithoutBrackets = "Location from the map";
            public static string ReportLocation_AddressPlaceHolder_Unavailable = "(Location not available)";
            public static string ReportLocation_AddressHintLabel_Offline = "You can't enter an address when offline, but you can use your current location.";
            public static string ReportDetail_DetailHint = "Describe in more detail (required)";
            public static string ReportDetail_ContactTitle = "Your contact details";
            /// <summary>
            /// Contains HTML (&lt;br/&gt; breaks and an anchor) and a {0} slot inside the href for
            /// the website link. It must therefore be formatted with the link and shown by an
            /// HTML-aware view. The two literals are joined at compile time.
            /// </summary>
            public static string ReportDetail_ContactPrivacySpiel = "This helps the council get in touch if they need more information.<br/><br/>Some councils may share certain details with their contractors in order to resolve the matter.<br/><br/>" +
                "See the <a style=\"text-decoration:none\" href=\"{0}\">council website</a> for their privacy policy.";
            /// <summary>
            /// Same text with no link and no {0} slot. string.Format ignores surplus arguments, so
            /// formatting it with a link changes nothing.
            /// </summary>
            public static string ReportDetail_ContactPrivacySpielNoURL = "This helps the council get in touch if they need more information.<br/><br/>Some councils may share certain details with their contractors in order to resolve the matter.<br/><br/>" +
                "See the council website for their privacy policy.";
            public static string ReportDetail_ContactNameHint = "Name (required)";
            public static string ReportDetail_ContactPhoneHint = "Phone number (required)";
            public static string ReportDetail_ContactEmailHint = "Email address (optional)";
            public static string ReportSend_Title = "Ready to send?";
            public static string ReportSend_Instructions = "Here's what you've entered. Tap Send if this looks good to go.";
            public static string ReportSend_ProviderLogoTitle = "Your report will be sent to";
            public static string ReportSend_ReportTypeTitle = "Report type";
            public static string ReportSend_PhotosTitle = "Photos";
            public static string ReportSend_LocationTitle = "Location";
            public static string ReportSend_DescriptionTitle = "Description";
            public static string ReportSend_ContactNameTitle = "Contact name";
            public static string ReportSend_ContactPhoneTitle = "Phone number";
            public static string ReportSend_ContactEmailTitle = "Email address";
            public static string ReportSend_NotProvided = "(not provided)";
            public static string NoResponseText1 = "No responses yet";
            public static string NoResponseText2 = "Responses from the council about this report will show here.";
            public static string NoResponseText3 = "We'll notify you when a new response is received.";
            public static string Save_Draft_Report_Confirmation_Text = "Do you want to save this draft report, or discard it?";




        }

        /// <summary>
        /// Unlike its sibling groups, this class is not static and has an explicit empty
        /// constructor. Its members are const, so they are read through the type name, and an
        /// instance carries nothing.
        /// </summary>
        public class AppCenterConstants
        {
            public AppCenterConstants()
            {
            }
            public const string AppSecretType = "Antenno Android";
            public const string AppSecret = "YOUR_APPCENTER_APP_SECRET";
        }

        public static class DateTime
        {
            /// <summary>
            /// Gives the day without a leading zero, the month with a leading zero and a four-digit
            /// year, separated by slashes. In a .NET custom pattern '/' is the culture's date
            /// separator, so it prints as a slash only for cultures that use one, or when
            /// InvariantCulture is passed.
            /// </summary>
            public const string CREATED_DATE_FORMAT = "d/MM/yyyy";
            /// <summary>
            /// Adds a 12-hour hour without a leading zero, two-digit minutes and the culture's
            /// AM/PM designator (tt), which some cultures leave empty.
            /// </summary>
            public const string RESPONSE_DATE_FORMAT = "d/MM/yyyy h:mm tt";
        }

        /// <summary>
        /// Each value equals its field name.
        /// </summary>
        public static class Intents
        {
            public const string NewPostsRetrieved = "NewPostsRetrieved";
            public const string NewResponseReceived = "NewResponseReceived";
        }

        /// <summary>
        /// Each channel is described by a name constant and an id constant: one pair for posts and
        /// one for issue report responses.
        /// </summary>
        public static class NotificationChannels
        {
            public const string AntennoPostNotificationChannelName = "Antenno Posts";
            public const string AntennoPostNotificationChannelId = "AntennoNotificationChannel";
            public const string AntennoIssueReportResponseNotificationChannelName = "Antenno Issue Report Responses";
            public const string AntennoIssueReportResponseNotificationChannelId = "AntennoIssueReportResponseNotificationChannel";
        }

        public static class NotificationTitles
        {
            public const string RegistrationComplete = "New Posts";
        }


        /// <summary>
        /// Activity labels. Every value in this group is distinct, so a recorded label maps back to
        /// exactly one constant. Most are upper case with underscores, but ListView is "List_View",
        /// and an exact-case comparison will not match "LIST_VIEW".
        /// </summary>
        public static class TrackableAction
        {
            public const string View = "VIEW";
            public const string ListView = "List_View";
            public const string View_Missing = "VIEW_MISSING";
            public const string Delete = "DELETE";
            public const string RefinePlaceDelete = "REFINE_PLACE_DELETE";
            public const string RefineProfileDelete = "REFINE_PROFILE_DELETE";
            public const string PostAllPlacesMissing = "ALL_PLACES_MISSING";
            public const string MissingPlaceOnPost = "MISSING_PLACE";
            public const string LinkClickThrough = "LINK_CLICK_THROUGH";
            public const string ConnectivityCheck = "CONNECTIVITY_CHECK";
            public const string FcmOnDeletedMessages = "FCM_ON_DELETED_MESSAGES"; // This is the name for known Firebase server so it is not camel-style naming
            public const string TopicOptOutDialogListShow = "TOPIC_OPT_OUT_LIST_SHOW";
            public const string TopicOptOutDialogListClose = "TOPIC_OPT_OUT_LIST_CLOSE";
            public const string TopicOptOutDialogListPlace = "TOPIC_OPT_OUT_LIST_PLACE";
            public const string TopicOptOutDialogListProfile = "TOPIC_OPT_OUT_LIST_PROFILE";
            public const string TopicOptOutDialogDetailShow = "TOPIC_OPT_OUT_DETAIL_SHOW";
            public const string TopicOptOutDialogDetailClose = "TOPIC_OPT_OUT_DETAIL_CLOSE";
            public const string TopicOptOutDialogDetailPlace = "TOPIC_OPT_OUT_DETAIL_PLACE";
            public const string TopicOptOutDialogDetailProfile = "TOPIC_OPT_OUT_DETAIL_PROFILE";
            /// <summary>
            /// The report actions use short values such as ADD and SEND with no report prefix, so
            /// the label alone does not name a report.
            /// </summary>
            public const string Report_Add = "ADD";
            public const string Report_Edit = "EDIT";
            public const string Report_Exit_Save = "EXIT_SAVE_DRAFT";
            public const string Report_Exit_Discard = "EXIT_DISCARD";
            public const string Report_Delete_NoChanges = "DELETE_NOCHANGES";
            public const string Report_Send = "SEND";
            public const string Report_Delete_Draft = "DELETE_DRAFT";
            public const string Report_Delete_Sent = "DELETE_SENT";
            public const string Report_Submitted_View = "REPORT_SUBMITTED_VIEW";
            public const string Report_SelectReportCategory = "SELECT_REPORT_CATEGORY";
            public const string Report_UpdateReportCategory = "UPDATE_REPORT_CATEGORY";
            public const string Report_UpdateReportType = "UPDATE_REPORT_TYPE";
            public const string Report_Add_Photo_Camera = "ADD_PHOTO_CAMERA";
            public const string Report_Add_Photo_Device = "ADD_PHOTO_DEVICE";
            public const string Report_Remove_Photo = "REMOVE_PHOTO";
            /// <summary>
            /// FROM_CURRENT_LOCATION here and USE_CURRENT_LOCATION in
            /// Report_Location_DeviceLocation are different values, so swapping the two constants
            /// changes what is recorded.
            /// </summary>
            public const string Report_From_CurrentLocation = "FROM_CURRENT_LOCATION";
            public const string Report_From_PhotoLocation = "FROM_PHOTO_LOCATION";
            public const string Report_Location_DeviceLocation = "USE_CURRENT_LOCATION";
            public const string Report_Location_EnterAddress = "USE_ADDRESS";
            public const string Report_Open_Tab = "OPEN_REPORT_TAB";
            public const string Submitted_Report_Detail = "VIEW_REPORT_DETAIL";
            public const string Submitted_Report_Responses = "VIEW_REPORT_RESPONSES";
            public const string MultiDevice_Device = "MULTI_DEVICE_DEVICE";
            public const string MultiDevice_ConfigProfile = "MULTI_DEVICE_PROFILE";
            public const string MultiDevice_Place = "MULTI_DEVICE_PLACE";
        }

        /// <summary>
        /// All limits here are integers except ReportPhoto_MaxWidthOrHeight. That one is float, so
        /// it enters floating-point arithmetic without a cast.
        /// </summary>
        public static class Validations
        {
            public const int ReportDescription_MaxLength = 1000;
            public const int ReportName_MaxLength = 40;
            public const int ReportPhone_MaxLength = 20;
            public const int ReportEmail_MaxLength = 50;
            /// <summary>
            /// Matches the "up to three photos" wording of Messages.AddPhoto_Hint, but that text is
            /// not derived from this value.
            /// </summary>
            public const int ReportPhoto_MaxCount = 3;
            public const float ReportPhoto_MaxWidthOrHeight = 1600;
            public const int ReportClearAddress_MaxDistance = 20;
        }

        public static class WebApi
        {
            /// <summary>
            /// Because this field is static readonly, APP_CONFIG_URI is read once when WebApi is
            /// initialized, and later changes to the variable are not seen. The ?? falls back to
            /// the built-in default only when the variable is absent, since GetEnvironmentVariable
            /// then returns null.
            /// </summary>
            public static readonly string DefaultConfigProfileUri = Environment.GetEnvironmentVariable("APP_CONFIG_URI") ?? "https://api.reporting-app.example/api/config";

            /// <summary>
            /// Actions which are a specific URL to our general API Post/Get method
            /// </summary>
            public static class Actions
            {
                /// <summary>
                /// Path segments for API calls. Their casing can differ from similar names under
                /// Controllers: for example, contentitems here versus contentItems there. The two
                /// are separate constants and are not interchangeable.
                /// </summary>
                public const string Places = "places";
                public const string ExcludedPlaceTopic = "excludedPlaceTopic";
                public const string ExcludedProfileTopic = "excludedProfileTopic";
                public const string UpdateGcmToken = "notificationToken";
                public const string UpdateMobileDeviceInfo = "mobileDeviceInfo";
                public const string AppStart = "appstart"; // used for a "counter"
                public const string ContentItems = "contentitems";
                public const string Thank = "thank";
                public const string Unthank = "unthank";
                public const string Shared = "shared";
                public const string Rename = "rename";
                public const string IssueReports = "issueReports";
                public const string IssueReportResponse = "issueReportsResponse";
                public const string ReportTypes = "reportTypes";
                public const string IssueReportsFile = "files";
                // custom action name of IssueReports to get report types
                public const string IssueReportTypes = "issueReports/reportTypes";
                public const string IsAlive = "isAlive";
                public const string Check = "check";  
                /// <summary>
                /// Starts with "?", so it is a query string appended directly to a URL rather than
                /// a path segment joined with a slash.
                /// </summary>
                public const string OnlyIfNew = "?OnlyIfNew";
            }

            public static class ApiManagement
            {
                /// <summary>
                /// FileUploadTimeout is 600 times DefaultTimeout (3000000 / 5000), and both are in
                /// the same unit.
                /// </summary>
                public const int DefaultTimeout = 5000;
                public const int FileUploadTimeout = 3000000;
            }

            public static class Controllers
            {
                public const string ContentItems = "contentItems";
                public const string Public = "public";
                public const string Config = "config";
                public const string Profile = "profile";
                public const string Tracking = "tracking";
                /// <summary>
                /// Equal to Tracking + "/list", a sub-path under the tracking controller.
                /// </summary>
                public const string TrackingList = "tracking/list";
            }

            public static class Filters
            {
                public const string Undelivered = "undelivered";
                public const string All = "all";
            }

            /// <summary>
            /// Web-api Codes for Server->Mobile Notification Messages
            /// </summary>
            public static class ServerNotificationMessageCode
            {
                /// <summary>
                /// Each code equals its field name. Since == on strings is ordinal and
                /// case-sensitive, an incoming code must match exactly. FcmOnDeletedMessages here
                /// is not the same value as TrackableAction.FcmOnDeletedMessages, which is upper
                /// case with underscores.
                /// </summary>
                public const string NewNotificationAvailable = "NewNotificationAvailable";
                public const string NewNotificationAvailableSystem = "NewNotificationAvailableSystem";
                public const string NewNotificationAvailableSilent = "NewNotificationAvailableSilent";
                public const string NewIssueReportResponseAvailable = "NewIssueReportResponseAvailable";
                public const string FcmOnDeletedMessages = "FcmOnDeletedMessages";
                public const string HeartbeatNotification = "HeartbeatNotification";
            }
        }


    }
}
