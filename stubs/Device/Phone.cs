// Stand-in for the phone's start: creates the application the manifest names, runs its OnCreate and
// starts the launcher activity (Host.Start, which also fires the process resume). Used by Program.cs
// and by the tests, so both start the app the same way.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.StandIn;

public static class Phone
{
    public static void Start()
    {
        // On a phone the app's data folder (SpecialFolder.Personal) exists before the app runs.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        XNamespace android = "http://schemas.android.com/apk/res/android";
        var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
        var appTypes = Assembly.Load("App").GetTypes();
        Type TypeOf(XElement element) => appTypes.Single(t => string.Equals(t.FullName, (string)element.Attribute(android + "name"), StringComparison.OrdinalIgnoreCase));

        var application = manifest.Root.Element("application");
        var launcher = application.Elements("activity").First(a => a.Descendants("category").Any(c => (string)c.Attribute(android + "name") == "android.intent.category.LAUNCHER"));
        var app = (Android.App.Application)Activator.CreateInstance(TypeOf(application), IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);

        Host.Start(app, TypeOf(launcher));
    }
}
