using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Types;
using System.Collections.Generic;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    public class BaseActivity : AppCompatActivity
    {
        /// <summary>
        /// Gets the current running Antenno application
        /// </summary>
        protected AntennoApplication GetAntennoApplication()
        {
            return (AntennoApplication) Application;
        }

        /// <summary>
        /// Checks to see if a fragment has been added to activity.
        /// Should always be called before displaying a dialog
        /// We do not want to show a dialog on a background activity..
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        protected bool CheckFragmentNotShowing(string tag)
        {
            // Pending transactions are run first so a fragment just added or removed is seen by
            // the lookup below.
            SupportFragmentManager.ExecutePendingTransactions();

            // An empty or blank tag counts as showing, so callers never display a dialog without a
            // tag.
            if (string.IsNullOrWhiteSpace(tag))
                return false;

            return SupportFragmentManager.FindFragmentByTag(tag) == null;
        }

        protected void RemoveFragment(string fragmentTag)
        {
            // Pending transactions run first so a fragment added but not yet committed can still
            // be found and removed.
            SupportFragmentManager.ExecutePendingTransactions();

            if (!string.IsNullOrEmpty(fragmentTag))
            {
                var fragment = SupportFragmentManager.FindFragmentByTag(fragmentTag);
                if (fragment != null)
                    RunOnUiThread(() =>
                    {
                        var transaction = SupportFragmentManager.BeginTransaction();
                        transaction.Remove(fragment);
                        transaction.Commit();
                    });
            }
        }
    }
}
