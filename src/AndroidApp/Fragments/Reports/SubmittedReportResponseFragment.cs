/*
 * Lists the responses to a submitted report and records that the user has read them. OnCreateView
 * loads the view model and copies its responses into a list shared with the recycler adapter.
 * OnViewCreated then wires the views and marks them as created. MarkResponsesViewed, when a caller
 * has set HasViewedResponses, flags unread responses locally and saves each one. It also sets
 * ShouldUpdateResponsesData and sends any unsent read flags to the server in the background.
 * OnResume or a direct call to UpdateResponseListDataSource then recopies the list and refreshes
 * the adapter once per set flag. ClearAllNotifications clears the system notification for the
 * report.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    public class SubmittedReportResponseFragment : BaseViewModelFragment<IReportViewModel>
    {
        /// <summary>
        /// Set at the end of OnViewCreated; OnResume refreshes only after the recycler and adapter
        /// exist.
        /// </summary>
        private bool ViewCreated;
        private View view;
        private IIssueReportService issueReportService;
        private IIssueReportManager issueReportManager;
        /// <summary>
        /// The same list instance is given to the adapter, so refreshes clear and refill it in
        /// place and then notify the adapter. Writes are done under a lock on the list.
        /// </summary>
        private List<IIssueReportResponse> data = new List<IIssueReportResponse>();

        /// <summary>
        /// Set by a caller; MarkResponsesViewed does nothing while it is false.
        /// </summary>
        public bool HasViewedResponses { get; set; }
        /// <summary>
        /// Set by MarkResponsesViewedLocally and cleared by UpdateResponseListDataSource, so each
        /// change causes one refresh.
        /// </summary>
        public bool ShouldUpdateResponsesData { get; set; }
        private LinearLayout EmptyStateLayout { get; set; }
        private TextView NoResponseTextView1 { get; set; }
        private TextView NoResponseTextView2 { get; set; }
        private TextView NoResponseTextView3 { get; set; }
        private RecyclerView ResponseRecyclerView { get; set; }
        private ResponsesRecyclerAdapter ResponseRecyclerAdapter { get; set; }
        private RecyclerView.LayoutManager ResponseRecyclerViewLayoutManager { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            view = inflater.Inflate(Resource.Layout.SubmittedReportResponseFragment, container, false);

            LoadModelData();
            InitialiseInstances();

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            InitialiseViews();
            ViewCreated = true;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The list is refreshed only while this page is marked user-visible and its views have
            // been created.
            if (UserVisibleHint && ViewCreated)
                this.UpdateResponseListDataSource();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        private void LoadModelData()
        {
            if (Arguments.ContainsKey("IssueReportIdBundleKey"))
            {
                var reportId = Arguments.GetString("IssueReportIdBundleKey");

                // Loads the report, then its responses, and copies them into the shared list
                // before Wait returns.
                var task = Task.Run(async () =>
                {
                    await ViewModel.LoadViewModelData(reportId, true);
                    ViewModel.LoadIssueReportResponses();
                    lock (data)
                    {
                        data.Clear();
                        data.AddRange(ViewModel.IssueReportResponses);
                    }
                });

                task.Wait();
            }
        }

        private void InitialiseViews()
        {
            EmptyStateLayout = view.FindViewById<LinearLayout>(Resource.Id.NoReportsLayout);
            // The empty-state layout and the recycler use opposite visibilities from the same
            // count, so only one of them shows.
            EmptyStateLayout.Visibility = ViewModel.IssueReportResponses.Count > 0 ? ViewStates.Gone : ViewStates.Visible;

            NoResponseTextView1 = view.FindViewById<TextView>(Resource.Id.NoResponseTextView1);
            NoResponseTextView1.Text = CommonConstants.Messages.NoResponseText1;
            NoResponseTextView2 = view.FindViewById<TextView>(Resource.Id.NoResponseTextView2);
            NoResponseTextView2.Text = CommonConstants.Messages.NoResponseText2;
            NoResponseTextView3 = view.FindViewById<TextView>(Resource.Id.NoResponseTextView3);
            NoResponseTextView3.Text = CommonConstants.Messages.NoResponseText3;

            ResponseRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.responseRecyclerView);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                ResponseRecyclerView.NestedScrollingEnabled = false;


            ResponseRecyclerViewLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            ResponseRecyclerView.SetLayoutManager(ResponseRecyclerViewLayoutManager);

            // The adapter reads the shared data list directly.
            ResponseRecyclerAdapter = new ResponsesRecyclerAdapter(data);

            ResponseRecyclerView.SetAdapter(ResponseRecyclerAdapter);

            ResponseRecyclerView.Visibility = ViewModel.IssueReportResponses.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private void InitialiseInstances()
        {
            issueReportService = BootStrapper.Resolve<IIssueReportService>();
            issueReportManager = BootStrapper.Resolve<IIssueReportManager>();
        }

        /// <summary>
        /// Does nothing unless ShouldUpdateResponsesData is set. It recopies the view model's
        /// responses into the shared list and, if the fragment is still attached, tells the adapter
        /// on the UI thread. The flag is cleared even when the fragment is detached, so the next
        /// call skips the refresh.
        /// </summary>
        public void UpdateResponseListDataSource()
        {
            if (this.ShouldUpdateResponsesData)
            {
                lock (data)
                {
                    data.Clear();
                    data.AddRange(ViewModel.IssueReportResponses);                   
                }
                
                // A detached fragment has no Activity to post to, so the notify step is skipped
                // then.
                if (IsAdded && Activity != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        ResponseRecyclerAdapter.NotifyDataSetChanged();
                    });
                }

                ShouldUpdateResponsesData = false;
            }
        }

        /// <summary>
        /// Runs only with a view model, HasViewedResponses set and at least one response. Local
        /// marking happens only when NumberOfNewResponses is above zero. The server step runs in
        /// either case. Exceptions from the local step are caught and logged here.
        /// </summary>
        public void MarkResponsesViewed()
        {
            try
            {
                if (ViewModel != null && HasViewedResponses && ViewModel.IssueReportResponses.Count > 0)
                {
                    //If there are New Responses update Local Database to set read flag and update server if records have not yet been successfully sent.
                    if (ViewModel.NumberOfNewResponses > 0)
                        MarkResponsesViewedLocally();

                    //Mark the responses on the server that the user has viewed them.
                    MarkResponsesViewedOnServer();
                }
            }
            catch (Exception ex)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("Exception caught in SubmittedReportViewController.MarkResponsesViewed", ex.Message, LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        /// <summary>
        /// Marks each unread response as read and saves it, waiting for each save before the next.
        /// The refresh flag is set only after all saves succeed. If a save throws, the rest of the
        /// responses are skipped and the flag stays unset.
        /// </summary>
        private void MarkResponsesViewedLocally()
        {
            try
            {
                ViewModel.IssueReportResponses.Where(x => x.HasResponseRead == false).ToList().ForEach(x =>
                {
                    //Mark the responses read locally.
                    x.HasResponseRead = true;

                    //Save the read flag into the Local Db.
                    var task = Task.Run(async () =>
                    {
                        await issueReportManager.InsertOrUpdateIssueReportResponse(x);
                    });
                    task.Wait();
                });

                //Indicate that new data has been recived and UI needs to be updated.
                this.ShouldUpdateResponsesData = true;
            }
            catch (Exception ex)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("Exception caught in SubmittedReportViewController.MarkResponsesViewedLocally", ex.Message, LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        //Tell WebServer that the content has been viewed by the user
        private void MarkResponsesViewedOnServer()
        {
            // The task is not awaited, so MarkResponsesViewed returns before the server call
            // finishes. Its errors are caught and logged inside the task.
            Task.Run(async () =>
            {
                try
                {
                    // If unsent responses exist in Local Database send the READ flag to server.
                    var irrs = ViewModel.IssueReportResponses.Where(x => x.ReadFlagSavedToServer == false).ToList();
                    if (irrs.Count > 0)
                    {
                        //Make call to server to put in read flags.
                        await issueReportService.ViewedIssueReportResponses(irrs.Select(x => x.IssueReportResponseId).ToList());

                        //Set local DB response record as set on server.
                        foreach (var x in irrs)
                        {
                            // Each response is flagged as sent and saved locally only after the
                            // server call has returned.
                            x.ReadFlagSavedToServer = true;
                            await issueReportManager.InsertOrUpdateIssueReportResponse(x);
                        }
                    }
                }
                catch (Exception ex)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("Exception caught in SubmittedReportViewController.MarkResponsesViewedOnServer", ex.Message, LogLevel.Error, TrackEventType.LogMessage);
                }

            });
        }

        /// <summary>
        /// Clears the notification for the report's ServerId. It is skipped when there is no view
        /// model or report, and failures are logged.
        /// </summary>
        public void ClearAllNotifications()
        {
            try
            {
                if (ViewModel != null && ViewModel.IssueReport != null)
                {
                    AndroidPlatformNotificationManager.ClearReportNotification(ViewModel.IssueReport.ServerId);
                }
            }
            catch(Exception ex)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("SubmittedReportResponseFragment - Clearing notifications failed", ex.Message, LogLevel.Error, TrackEventType.LogMessage);
            }
        }
    }
}
