/*
 * Shows the "More" screen: the app version and support code with copy buttons, links to the terms
 * and privacy pages, and a contact-support action. The contact-support action opens a prefilled
 * email draft. All values come from the view model. The clipboard manager is fetched once in
 * OnCreateView and shared by both copy handlers, and OnResume sets the toolbar title.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments
{
    public class MoreMenuFragment : BaseViewModelFragment<IMoreMenuViewModel>
    {

        private ClipboardManager clipboard;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Bootstrap
            base.OnCreateView(inflater, container, savedInstanceState);

            // Create the fragment page layout
            View fragmentView = inflater.Inflate(Resource.Layout.fragment_more, container, false);

            // Prepare user interface
            clipboard = (ClipboardManager)Context.GetSystemService("clipboard");

            var txtSupportCode = fragmentView.FindViewById<TextView>(Resource.Id.txtSupportCode);
            var btnCopySupportCode = fragmentView.FindViewById<ImageView>(Resource.Id.btnCopySupportCode);
            var txtVersion = fragmentView.FindViewById<TextView>(Resource.Id.txtVersion);
            var btnCopyVersion = fragmentView.FindViewById<ImageView>(Resource.Id.btnCopyVersion);
            var txtTerm = fragmentView.FindViewById<TextView>(Resource.Id.txtTerm);
            var txtPrivacy = fragmentView.FindViewById<TextView>(Resource.Id.txtPrivacy);
            var txtContactSupport = fragmentView.FindViewById<TextView>(Resource.Id.txtContactSupport);

            txtPrivacy.Click += TxtPrivacy_Click;
            txtTerm.Click += TxtTerm_Click;

            // A null version is shown as an empty string; BtnVersion_Click copies it the same way.
            txtVersion.Text = ViewModel.AppVersion ?? "";
            btnCopyVersion.Click += BtnVersion_Click;

            txtSupportCode.Text = ViewModel.SupportCode;
            btnCopySupportCode.Click += TxtSupportCode_Click;

            txtContactSupport.Click += TxtContactSupport_Click;

            return fragmentView;
        }

        private void TxtContactSupport_Click(object sender, EventArgs e)
        {
            var intent = new Intent(Intent.ActionView);
            // Subject and body are URI-encoded separately, so spaces and line breaks survive in
            // the mailto link. For example, support code "X1" gives the subject "Antenno enquiry
            // (X1)". The body carries device, OS, app version and support code.
            var uri = Android.Net.Uri.Parse("mailto:" + ViewModel.SupportEmailAddress + "?subject=" + Android.Net.Uri.Encode("Antenno enquiry (" + ViewModel.SupportCode + ")") + "&body=" +
                Android.Net.Uri.Encode("Note: This email address is for app technical support only and does not contact your council.\n\n" +
                "Describe your enquiry or issue below.\n\n\n\n" +
                "Device: " + ViewModel.DeviceManufacturer + " - " + ViewModel.DeviceModel + "\n" +
                "OS: " + ViewModel.MobileOs + " - " + ViewModel.MobileOsVersion + "\n" +
                "App version: " + ViewModel.AppVersion + "\n" +
                "Support code: " + ViewModel.SupportCode));
            intent.SetData(uri);

            // Without an app that handles mailto links, StartActivity throws
            // ActivityNotFoundException, which is turned into a toast.
            try
            {
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(Activity, "Error. There is no email client installed", ToastLength.Short).Show();
            }
        }

        private void TxtSupportCode_Click(object sender, EventArgs e)
        {
            // Replaces the current primary clip with the support code under the label
            // "Antenno.SupportCode".
            ClipData clip = ClipData.NewPlainText("Antenno.SupportCode", ViewModel.SupportCode);
            clipboard.PrimaryClip = clip;
            Toast.MakeText(Activity, "Copied", ToastLength.Short).Show();
        }

        private void TxtTerm_Click(object sender, EventArgs e)
        {
            // The terms page opens in whatever app handles ACTION_VIEW for this URL;
            // TxtPrivacy_Click does the same with PrivacyUrl.
            var uri = Android.Net.Uri.Parse(ViewModel.TermsUrl);

            var intent = new Intent(Intent.ActionView, uri);

            StartActivity(intent);
        }

        private void TxtPrivacy_Click(object sender, EventArgs e)
        {
            var uri = Android.Net.Uri.Parse(ViewModel.PrivacyUrl);

            var intent = new Intent(Intent.ActionView, uri);

            StartActivity(intent);
        }

        private void BtnVersion_Click(object sender, EventArgs e)
        {
            ClipData clip = ClipData.NewPlainText("Antenno.AppVersion", ViewModel.AppVersion ?? "");
            clipboard.PrimaryClip = clip;
            Toast.MakeText(Activity, "Copied", ToastLength.Short).Show();
        }

        public override void OnResume()
        {
            // Bootstrap
            base.OnResume();

            // The cast requires the host to be LandingActivity, as in the content items fragment.
            var activity = (LandingActivity)Activity;
            activity.SupportActionBar.SetTitle(Resource.String.title_more);
        }
    }
}
