/*
 * Sets up process-wide behaviour when the Android process starts: unhandled exceptions from both
 * the Android runtime and the .NET app domain go to the resolved logging manager, AppCompat may
 * load vector drawables from resources, and the process lifecycle is observed. Each time the whole
 * app comes to the foreground, it schedules a post refresh from the server and sends the messaging
 * token.
 */
using System;
using Android.App;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;

namespace Selvavan.Antenno.Mobile.AndroidApp
{
	[Application(Debuggable = false, Theme = "@style/Antenno")]
	public class AntennoApplication : Application, ILifecycleObserver
	{
		public AntennoApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
		{
			// Current is set in the constructor, so it can be read before OnCreate runs.
			Current = this;
		}

		public static AntennoApplication Current { get; private set; }

		public bool HasRefreshedPostsOnLaunch { get; set; } = false;

		public override void OnCreate()
		{
			base.OnCreate();

			AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			// needed to use svg image files with appcompat
			// This generates a build warning "VectorEnabledTintResources is deprecated" this is ok.
			AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

			// register for lifecycle callbacks
			ProcessLifecycleOwner.Get().Lifecycle.AddObserver(this);
		}

		public override void OnTerminate()
		{
			base.OnTerminate();
			// Removing the handlers mirrors their registration in OnCreate.
			AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is cast with "as", so an object that is not an Exception is logged
			// as null.
			BootStrapper.Resolve<ILoggingManager>().Log(nameof(CurrentDomain_UnhandledException), e.ExceptionObject as Exception, string.Empty, TrackEventType.LogMessage, null);
		}

		static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
		{
			BootStrapper.Resolve<ILoggingManager>().Log(nameof(AndroidEnvironment_UnhandledExceptionRaiser), e.Exception, string.Empty, TrackEventType.LogMessage, null);
		}

		/// <summary>
		/// The Export attribute exposes this method to Java so the lifecycle observer can call it
		/// when the app process, not a single activity, resumes.
		/// </summary>
		[Lifecycle.Event.OnResume]
		[Java.Interop.Export]
		public void ApplicationOnResume()
		{
			AndroidCheckPostsAndNotifyManager.SchedulePostRefreshFromServer();
			AndroidDeviceRegistrationManager.UpdateMessagingTokenToServer();
		}
	}
}
