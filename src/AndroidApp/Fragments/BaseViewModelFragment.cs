using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Selvavan.Antenno.Mobile.Shared;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments
{
    public class BaseViewModelFragment<T> : AndroidX.Fragment.App.Fragment
    {
        protected T ViewModel { get; private set; }

        /// <summary>
        /// Every screen of the app is an AppCompatActivity, so the host is handed out as one.
        /// </summary>
        public new AppCompatActivity Activity => (AppCompatActivity)base.Activity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view model is resolved here, so subclasses may use ViewModel only after calling
            // base.OnCreateView.
            ViewModel = BootStrapper.Resolve<T>();
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
