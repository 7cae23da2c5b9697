/*
 * Builds one Autofac container for the whole app and exposes it through two static Resolve
 * methods. The static constructor registers every component before the first Resolve, so callers
 * have nothing to initialise. Domain models get a new object per resolve. Managers, services, most
 * view models and the Android helpers share one instance each. The three summary view models are
 * built by delegates from named parameters that the caller passes in.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Managers;
using Selvavan.Antenno.Mobile.Shared.Repository;
using Selvavan.Antenno.Mobile.Shared.Services;
using Selvavan.Antenno.Mobile.Shared.Services.ExternalServices;
using IContentItemPlace = Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models.IContentItemPlace;

namespace Selvavan.Antenno.Mobile.Shared
{
    //The application bootstrapper class creates an Autofac container for our application
    public class BootStrapper
    {
        /// <summary>
        /// Runs once, before the first access to any static member. If building fails here, the
        /// type initialiser throws and every later use of BootStrapper fails as well.
        /// </summary>
        static BootStrapper()
        {
            var builder = new ContainerBuilder();

            //Domain Model objects
            builder.Register(n => new ConfigProfile()).As<IConfigProfile>();
            // These registrations have no lifetime setting, so each resolve runs the lambda and
            // returns a new model.
            builder.Register(n => new Device()).As<IDevice>();
            builder.Register(n => new Place()).As<IPlace>();
            builder.Register(n => new Location()).As<ILocation>();
            builder.Register(n => new ContentItem()).As<IContentItem>();
            builder.Register(n => new ContentItemPlace()).As<IContentItemPlace>();
            builder.Register(n => new UserNotification()).As<IUserNotification>();
            builder.Register(n => new IssueReport()).As<IIssueReport>();

            //Singleton Objects
            builder.RegisterType<AntennoRepository>().As<IAntennoRepository>().SingleInstance();
            // SingleInstance keeps one object per container. The container lives in a static
            // property, so that object lasts as long as the app and its state is shared by every
            // caller.
            builder.RegisterType<DeviceManager>().As<IDeviceManager>().SingleInstance();
            builder.RegisterType<LoggingManager>().As<ILoggingManager>().SingleInstance();
            builder.RegisterType<UserNotificationManager>().As<IUserNotificationManager>().SingleInstance();
            builder.RegisterType<ContentItemManager>().As<IContentItemManager>().SingleInstance();
            builder.RegisterType<ProfileManager>().As<IProfileManager>().SingleInstance();
            builder.RegisterType<IssueReportManager>().As<IIssueReportManager>().SingleInstance();

            //View Models as Singleton pattern.
            builder.RegisterType<Shared.ViewModels.ContentItemsViewModel>().As<IContentItemsViewModel>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.ContentItemDetailViewModel>().As<IContentItemDetailViewModel>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.PlacesViewModel>().As<IPlacesViewModel>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.AddEditPlaceViewModel>().As<IAddEditPlaceViewModel>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.ReportsViewModel>().As<IReportsViewModel>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.ReportSummaryViewModel>().As<IReportSummaryViewModel>().SingleInstance();

            //Services
            builder.RegisterType<HttpService>().As<IHttpService>().SingleInstance();
            builder.RegisterType<ConfigProfileService>().As<IConfigProfileService>().SingleInstance();
            builder.RegisterType<ContentItemService>().As<IContentItemService>().SingleInstance();
            builder.RegisterType<ProfileService>().As<IProfileService>().SingleInstance();
            builder.RegisterType<TrackingService>().As<ITrackingService>().SingleInstance();
            builder.RegisterType<IssueReportService>().As<IIssueReportService>().SingleInstance();
            builder.RegisterType<Shared.ViewModels.ReportViewModel>().As<IReportViewModel>().SingleInstance();

            builder.RegisterType<Shared.ViewModels.MoreMenuViewModel>().As<IMoreMenuViewModel>().SingleInstance();

	        builder.RegisterType<GeoIPService>().As<IGeoIPService>().SingleInstance();
            
            //Platform specific.
            builder.RegisterType<AndroidApp.Helpers.AndroidPlatformNotificationManager>().As<IPlatformNotificationManager>().SingleInstance();
            builder.RegisterType<AndroidApp.Helpers.AndroidDeviceRegistrationManager>().As<IPlatformDeviceRegistrationManager>().SingleInstance();
            // This is registered as its own concrete type, so callers must resolve
            // AndroidCheckPostsAndNotifyManager itself rather than an interface.
            builder.RegisterType<AndroidApp.Helpers.AndroidCheckPostsAndNotifyManager>().As<AndroidApp.Helpers.AndroidCheckPostsAndNotifyManager>().SingleInstance();

            //Alternateive ways of registering.
            builder.Register<IPlaceSummaryViewModel>((c, p) =>
            {
                // Reuses the parameters when they already form a list. Otherwise it copies them
                // once, so the named lookups do not enumerate the sequence again.
                var parameters = p as IList<Parameter> ?? p.ToList();
                // Values are matched by name, for example Resolve<IPlaceSummaryViewModel>(new
                // NamedParameter("summaryItemId", 5L), new NamedParameter("placeName", "Home"),
                // new NamedParameter("placeAddress", "Addr")). The id is supplied as a long.
                return new ViewModels.PlaceSummaryViewModel(parameters.Named<long>("summaryItemId"), parameters.Named<string>("placeName"), parameters.Named<string>("placeAddress"));
            });

            builder.Register<IContentItemSummaryViewModel>((c, p) =>
            {
                var parameters = p as IList<Parameter> ?? p.ToList();
                return new ViewModels.ContentItemSummaryViewModel(parameters.Named<ContentItem>("contentItem"));
            });

            builder.Register<IReportSummaryViewModel>((c, p) =>
            {
                var parameters = p as IList<Parameter> ?? p.ToList();
                // This delegate is registered after the singleton ReportSummaryViewModel above,
                // and Autofac uses the last registration as the default. Resolving
                // IReportSummaryViewModel therefore runs this delegate and creates a new view
                // model on each call.
                return new ViewModels.ReportSummaryViewModel(parameters.Named<IssueReport>("issueReport"), parameters.Named<List<IIssueReportResponse>>("issueReportResponses"));
            });

            //Container is build only once.
            Container = builder.Build();
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>The container.</value>
        private static IContainer Container { get; set; }

        /// <summary>
        /// Resolve the specified view model.
        /// </summary>
        public static T Resolve<T>()
        {
            // Throws if T was never registered. For a single-instance registration it returns the
            // shared object; for the others it returns a new one.
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Resolve the specified view model, with given parameters as configured in the ViewModel
        /// </summary>
        /// <param name="parameters"></param>
        public static T Resolve<T>(params Parameter[] parameters)
        {
            // The parameters reach the registration delegates above as p. For type registrations
            // they are used in constructor matching.
            return Container.Resolve<T>(parameters);
        }
    }
}
