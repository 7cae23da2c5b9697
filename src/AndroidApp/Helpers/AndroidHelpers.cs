/*
 * Android helpers for keyboard hiding, SDK-version branching, Play Services checks, snackbars,
 * HTML parsing with link underlines removed, image loading and reverse geocoding. Both image
 * loaders open the content URI more than once: they decode first, then RotateImage reopens the URI
 * to read the EXIF orientation and returns a rotated copy. LoadAndResizeBitmapAsync yields a
 * downsampled bitmap, or null on failure. AsStreamAsync caps the longer side at 1600 pixels,
 * rethrows failures and returns JPEG bytes. ReverseGeocodeCoords blocks its caller until the
 * geocoder answers and posts any text view change back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Database;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.ExifInterface.Media;
using AndroidX.Fragment.App;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Google.Android.Material.Snackbar;
using Android.Gms.Common;
using LogLevel = Selvavan.Antenno.Mobile.Shared.Types.LogLevel;

namespace Selvavan.Antenno.Mobile.AndroidApp.Helpers
{
    /// <summary>
    /// A link span that keeps URLSpan's click handling and link styling but draws without an
    /// underline; RemoveUnderlines swaps it in for each URLSpan.
    /// </summary>
    public class URLSpanNoUnderline : URLSpan
    {
        public URLSpanNoUnderline(string p_Url) : base(p_Url)
        {
        }

        public override void UpdateDrawState(TextPaint p_DrawState)
        {
            // The base call applies the link styling, including the underline, so the flag has to
            // be cleared after it.
            base.UpdateDrawState(p_DrawState);
            p_DrawState.UnderlineText = false;
        }
    }

    public static class AndroidHelpers
    {
        public static void HideSoftKeyboard(AndroidX.AppCompat.App.AppCompatActivity activity)
        {
            // A null activity is ignored rather than raising.
            if (activity != null)
            {
                InputMethodManager inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, 0);
            }
        }

        /// <summary>
        /// Runs defaultAction when the device's SDK level is at least earliestSupportVersionCode
        /// (Lollipop unless given), otherwise the fallback; with no fallback, older devices run
        /// nothing.
        /// </summary>
        public static void RunAsBackwardCompatible(System.Action defaultAction, System.Action backwardCompatibleAction = null, BuildVersionCodes earliestSupportVersionCode = BuildVersionCodes.Lollipop)
        {
            BuildVersionCodes sdkVersion = Build.VERSION.SdkInt;
            if (sdkVersion >= earliestSupportVersionCode)
            {
                defaultAction();
            }
            else
            {
                backwardCompatibleAction?.Invoke();
            }
        }

        public static bool IsPlayServicesAvailable()
        {
            var resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(AntennoApplication.Current);
            // Any result other than Success is logged with its code and reported as unavailable.
            if (resultCode != ConnectionResult.Success)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Google Play Services is not available. The result code is : " + resultCode, LogLevel.Error);
                return false;
            }
            return true;
        }

        public static void ShowSnackBar(View view, string text, int duration = Snackbar.LengthLong, string sourceClassName = null, string sourceMethodName = null)
        {
            try
            {
                Snackbar.Make(view, text, duration).Show();
            }
            catch (Java.Lang.RuntimeException runtimeException)
            {
                // Only Java runtime exceptions from building or showing the snackbar are
                // swallowed; the log entry uses the caller-supplied class and method names, which
                // may be null.
                BootStrapper.Resolve<ILoggingManager>().Log(sourceClassName, "Java.Lang.RuntimeException in " + sourceMethodName + ": " + runtimeException.Message, LogLevel.Error);
            }
        }

        public static ISpanned Html_FromHtml(string html)
        {
            // From Android N a mode flag is required; ModeLegacy asks for the same blank-line
            // separation of block elements that the older single-argument overload produces.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                return Html.FromHtml(html, FromHtmlOptions.ModeLegacy);
            }
            return Html.FromHtml(html);
        }

        public static ISpanned RemoveUnderlines(ISpanned theText)
        {
            // Works on a copy of the text, so spans can be removed and added while iterating the
            // array taken from it.
            SpannableString original = new SpannableString(theText);
            Java.Lang.Object[] urls = original.GetSpans(0, original.Length(), Java.Lang.Class.FromType(typeof(URLSpan)));

            foreach (URLSpan span in urls)
            {
                int start = original.GetSpanStart(span);
                int end = original.GetSpanEnd(span);
                original.RemoveSpan(span);
                URLSpanNoUnderline noUnderline = new URLSpanNoUnderline(span.URL);
                // The replacement reuses the removed span's URL and its exact start and end.
                original.SetSpan(noUnderline, start, end, 0);
            }

            return original;
        }

        public static async Task<Android.Graphics.Bitmap> LoadAndResizeBitmapAsync(this Android.Net.Uri uri, ContentResolver contentResolver)
        {
            // Target edge in pixels; the sample size below is derived from it.
            int targetSize = 100;
            Stream input = null;
            Android.Graphics.Bitmap resizedBitmap = null;

            try
            {
                input = contentResolver.OpenInputStream(uri);

                Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options() { InJustDecodeBounds = true };
                // With InJustDecodeBounds set, this pass fills only the dimensions into options
                // and returns no bitmap, which is why the stream is reopened for the real decode.
                await Android.Graphics.BitmapFactory.DecodeStreamAsync(input, null, options);
                input.Close();

                int height = options.OutHeight;
                int imageWidth = options.OutWidth;
                int scale = 1;

                // Images no larger than 100 on both sides keep scale 1. Otherwise the sample size
                // is the smaller side divided by 100 with integer division: 4000x3000 gives 3000 /
                // 100 = 30, while 150x50 gives 50 / 100 = 0, which the decoder treats like 1, so
                // it is decoded at full size.
                if (height > targetSize || imageWidth > targetSize)
                {
                    if (imageWidth > height)
                    {
                        scale = height / targetSize;
                    }
                    else
                    {
                        scale = imageWidth / targetSize;
                    }
                }

                options.InSampleSize = scale;
                options.InJustDecodeBounds = false;
                input = contentResolver.OpenInputStream(uri);

                resizedBitmap = await Android.Graphics.BitmapFactory.DecodeStreamAsync(input, null, options);
                input.Close();

                // Rotation opens the URI a third time to read EXIF data.
                resizedBitmap = RotateImage(resizedBitmap, uri, contentResolver);
            }
            catch (Java.Lang.Exception e)
            {
                // Failures are logged and not rethrown, so callers get null back and must check
                // for it.
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Exception opening image - uri:" + uri.ToString() + " Message: " + e.Message, LogLevel.Error);
            }
            catch (System.Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Exception opening image - uri:" + uri.ToString() + " Message: " + e.Message, LogLevel.Error);
            }
            finally
            {
                // Reached on both success and failure: a stream left open by an exception is
                // closed here, any close error is ignored, and a full garbage collection is then
                // forced whenever a stream was opened.
                if (input != null)
                {
                    try
                    {
                        input.Close();
                    }
                    catch (Exception) { }
                    System.GC.Collect();
                }
            }

            return resizedBitmap;
        }

        /// <summary>
        /// Resolves a document URI to a file path in two queries. The first reads column 0 of the
        /// document row and keeps the part after the first colon, so an invented "image:42" yields
        /// "42". The second looks that id up in the external images table and returns its _data
        /// column.
        /// </summary>
        public static string GetPathToImage(this Android.Net.Uri uri, FragmentActivity activity)
        {
            ICursor cursor = activity.ContentResolver.Query(uri, null, null, null, null);
            cursor.MoveToFirst();

            var documentId = cursor.GetString(0);
            documentId = documentId.Split(':')[1];
            cursor.Close();

            cursor = activity.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, "_id = ? ", new string[] { documentId }, null);
            cursor.MoveToFirst();
            string path = cursor.GetString(cursor.GetColumnIndex("_data"));
            cursor.Close();

            return path;
        }

        public static async Task<Stream> AsStreamAsync(this Android.Net.Uri uri, ContentResolver contentResolver)
        {
            Stream input = null;
            Android.Graphics.Bitmap resizedBitmap = null;

            try
            {
                input = contentResolver.OpenInputStream(uri);

                // The whole image is decoded at full resolution before any scaling.
                Android.Graphics.Bitmap loadedBitmap = await Android.Graphics.BitmapFactory.DecodeStreamAsync(input);

                input.Close();

                float square = 1600f;
                // The longer side is scaled to 1600 pixels: 4000x3000 gives 0.4 and becomes
                // 1600x1200, while an image whose longer side is 1600 or less gives 1 or more and
                // keeps its size.
                float scale = square / Math.Max(loadedBitmap.Width, loadedBitmap.Height);

                if (scale < 1)
                {
                    int width = (int)(scale * loadedBitmap.Width);
                    int height = (int)(scale * loadedBitmap.Height);

                    // The false argument turns filtering off for the scaled copy.
                    resizedBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(loadedBitmap, width, height, false);
                }
                else
                {
                    resizedBitmap = loadedBitmap;
                }

                resizedBitmap = RotateImage(resizedBitmap, uri, contentResolver);

            }
            catch (Java.Lang.Exception e)
            {
                // Unlike LoadAndResizeBitmapAsync, failures here are logged and rethrown, so the
                // caller sees them.
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Exception opening image - uri:" + uri.ToString() + " Message: " + e.Message, LogLevel.Error);
                throw;
            }
            catch (System.Exception e)
            {
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Exception opening image - uri:" + uri.ToString() + " Message: " + e.Message, LogLevel.Error);
                throw;
            }
            finally
            {
                if (input != null)
                {
                    try
                    {
                        input.Close();
                    }
                    catch (Exception) { }
                    System.GC.Collect();
                }
            }

            // Runs only when loading succeeded: a failure above is logged and passed on to the
            // caller.
            byte[] bitmapData;
            using (var stream = new MemoryStream())
            {
                // Compressed as JPEG at quality 90; the returned stream is a fresh MemoryStream
                // over these bytes, positioned at its start.
                await resizedBitmap.CompressAsync(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, stream);
                bitmapData = stream.ToArray();
            }

            return new MemoryStream(bitmapData);
        }

        /// <summary>
        /// Returns a copy of the bitmap rotated to match the EXIF orientation read from a fresh
        /// stream on the URI. Only the 90, 180 and 270 degree values rotate; any other value, flips
        /// included, gives angle 0 and an unrotated copy.
        /// </summary>
        private static Android.Graphics.Bitmap RotateImage(Android.Graphics.Bitmap sourceBitmap, Android.Net.Uri uri, ContentResolver contentResolver)
        {
            Stream input = null;

            try
            {
                input = contentResolver.OpenInputStream(uri);
                var exif = new ExifInterface(input);
                // A missing tag reads as Undefined, which falls through the switch with angle 0.
                var exifOrientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)global::Android.Media.Orientation.Undefined);

                float rotationAngle = 0;
                switch (exifOrientation)
                {
                    case (int)global::Android.Media.Orientation.Rotate90:
                        rotationAngle = 90;
                        break;
                    case (int)global::Android.Media.Orientation.Rotate180:
                        rotationAngle = 180;
                        break;
                    case (int)global::Android.Media.Orientation.Rotate270:
                        rotationAngle = 270;
                        break;
                }

                var matrix = new Android.Graphics.Matrix();
                matrix.PostRotate(rotationAngle);
                // A new bitmap is created even for angle 0; the final true asks for filtering
                // while transforming.
                return Android.Graphics.Bitmap.CreateBitmap(sourceBitmap, 0, 0, sourceBitmap.Width, sourceBitmap.Height, matrix, true);
            }
            catch (Exception e)
            {
                // On any failure the source bitmap comes back unrotated rather than raising.
                BootStrapper.Resolve<ILoggingManager>().Log("AndroidHelper", "Exception rotating image: " + e.Message, LogLevel.Error);
                return sourceBitmap;
            }
            finally
            {
                if (input != null)
                {
                    try
                    {
                        input.Close();
                    }
                    catch (Exception) { }
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Runs only when the view model has no address text yet and both coordinates are set;
        /// otherwise it returns null at once. The lookup runs on a pool thread, but Wait blocks the
        /// caller until it ends, and an exception inside it is rethrown from Wait wrapped in an
        /// AggregateException.
        /// </summary>
        public static string ReverseGeocodeCoords(Android.App.Activity activity, TextView textViewToUpdate, bool useFullAddress, IReportViewModel viewModel)
        {
            string result = null;
            if (string.IsNullOrEmpty(viewModel.AddressText) && viewModel.Lat != null && viewModel.Lng != null)
            {
                var geocodeTask = Task.Run(async () =>
                {
                    try
                    {
                        var geocoder = new Geocoder(activity);
                        // Asks for at most one address for the view model's coordinates.
                        IList<Address> addresses = await geocoder.GetFromLocationAsync((double)viewModel.Lat, (double)viewModel.Lng, 1);
                        
                        if (addresses.Any())
                        {
                            var address = (addresses[0]).GetAddressLine(0);
                            var addressLatitude = addresses[0].Latitude;
                            var addressLongitude = addresses[0].Longitude;

                            double? locationDistance = null;
                            Console.WriteLine("Geolocation completed:  " + address);

                            // This shorter text is what the view shows when useFullAddress is
                            // false.
                            var trimmedAddressText = StringHelpers.AddressTextWithoutCountry(address);

                            var locationA = new Location("")
                            {
                                Latitude = (double)viewModel.Lat,
                                Longitude = (double)viewModel.Lng
                            };

                            var locationB = new Location("")
                            {
                                Latitude = addressLatitude,
                                Longitude = addressLongitude
                            };

                            // Distance between the reported position and the matched address; it
                            // is stored with the detail and gates the UI update.
                            locationDistance = locationA.DistanceTo(locationB); // Distance in meters

                            // The view model receives the detail whatever the distance turns out
                            // to be.
                            viewModel.PopulateLocationDetail(address, addressLatitude, addressLongitude, viewModel.Lat, viewModel.Lng, locationDistance, viewModel.LocationSource);

                            // The full first address line is returned regardless of the distance
                            // check.
                            result = address;
                            // The view is only touched on the UI thread; when this method was
                            // itself called on the UI thread, the posted update can run only after
                            // it returns.
                            activity.RunOnUiThread(() =>
                            {
                                try
                                {
                                    // Only a match within 20 meters, say 12.5, sets and shows the
                                    // text; at 35 the view keeps its earlier text and visibility.
                                    if (locationDistance <= 20) // updates UI if phone fairly certain of location
                                    {
                                        textViewToUpdate.Text = useFullAddress ? address : trimmedAddressText;
                                        textViewToUpdate.Visibility = ViewStates.Visible;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Error updating the text view: " + ex.Message);
                                }
                            });
                        }
                        else
                        {
                            // With no match nothing is stored on the view model and the method
                            // returns null.
                            Console.WriteLine("Geolocation completed, but no addresses provided");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception in GeoLocation: " + e.Message);
                        throw;
                    }
                });
                geocodeTask.Wait();
            }

            return result;
        }

    }
}
