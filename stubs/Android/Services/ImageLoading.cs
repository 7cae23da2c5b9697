// Stand-in for FFImageLoading: LoadUrl(..).Into(view) fetches the image over HTTP into a cache file
// under the app's data folder (SpecialFolder.Personal), sets it on the view and calls Success with the file's path,
// both on the UI thread.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using FFImageLoading.Views;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
    }

    public class ImageService : IImageService
    {
        ImageService() { }

        public static IImageService Instance { get; } = new ImageService();

        /// <summary>
        /// cacheDuration is ignored and the cache file is kept until it is deleted, whereas
        /// FFImageLoading drops disk cache entries once their duration has passed.
        /// </summary>
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter(url);
    }

    public static class TaskParameterPlatformExtensions
    {
        static readonly HttpClient http = new HttpClient();

        public static IScheduledWork Into(this TaskParameter parameters, ImageViewAsync imageView)
        {
            Android.StandIn.Host.Worker(() =>
            {
                try
                {
                    var path = Path.Combine(Android.StandIn.Host.StoragePath("ffimageloading-cache"),
                        Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(parameters.Url))));
                    var result = LoadingResult.DiskCache;
                    if (!File.Exists(path))
                    {
                        File.WriteAllBytes(path, http.GetByteArrayAsync(parameters.Url).GetAwaiter().GetResult());
                        result = LoadingResult.Internet;
                    }
                    var bitmap = Android.Graphics.BitmapFactory.DecodeFile(path);
                    Android.StandIn.Ui.Post(() =>
                    {
                        imageView.SetImageBitmap(bitmap);
                        parameters.OnSuccess?.Invoke(new ImageInformation { FilePath = path }, result);
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine($"FFImageLoading: {parameters.Url} failed: {e.Message}");
                }
            });
            // The returned work has no members, so it cannot be cancelled or checked the way
            // FFImageLoading's IScheduledWork can.
            return new ScheduledWork();
        }

        sealed class ScheduledWork : IScheduledWork { }
    }
}

namespace FFImageLoading.Work
{
    public interface IScheduledWork
    {
    }

    public enum LoadingResult
    {
        DiskCache,
        Internet,
    }

    public class ImageInformation
    {
        internal ImageInformation() { }

        public string FilePath { get; internal set; }
    }

    public class TaskParameter
    {
        internal readonly string Url;
        internal Action<ImageInformation, LoadingResult> OnSuccess;

        internal TaskParameter(string url) { Url = url; }

        // The stand-in keeps the image's own size.
        public TaskParameter DownSampleInDip(int width = 0, int height = 0, bool? allowUpscale = null) => this;

        public TaskParameter Success(Action<ImageInformation, LoadingResult> action)
        {
            OnSuccess = action;
            return this;
        }
    }
}

namespace FFImageLoading.Views
{
    public class ImageViewAsync : Android.Widget.ImageView
    {
        // Made by the layout inflater.
        internal ImageViewAsync(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace FFImageLoading.Transformations
{
    // Imported by the app, nothing used.
    internal static class NamespaceAnchor
    {
    }
}

namespace FFImageLoading.Drawables
{
    // Imported by the app, nothing used.
    internal static class NamespaceAnchor
    {
    }
}
