/*
 * Resolves the view model of type T from BootStrapper in OnCreate, so ViewModel is unset until
 * base.OnCreate has run.
 */
using Android.OS;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    public class BaseViewModelActivity<T> : BaseActivity
    {
        protected T ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel = BootStrapper.Resolve<T>();
        }
    }
}
