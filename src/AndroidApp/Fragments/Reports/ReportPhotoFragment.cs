/*
 * Shows up to three photo slots for an issue report and keeps them in step with the report view
 * model. Saved photos come in from ViewModel.Photos through RenderPhotos and AddImage into the
 * local _selectedImageItems list. The add dialog leads through CheckPermission to the camera or
 * picker intents, which are started on the host activity. The remove buttons shift the list down
 * and redraw the slots. OnSaveInstanceState pushes the list back through PopulatePhotos, and only
 * when the static _hasPhotoModified flag says it changed. _imageWidth is also static, so both
 * fields are shared by every instance of the fragment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.ExifInterface.Media;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Selvavan.Antenno.Mobile.Shared.ViewModels;
using Google.Android.Material.Snackbar;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
	/// <summary>
	/// Slot order is fixed by the _imageViews and _removeButtons arrays, and _selectedImageItems[i]
	/// is always drawn in slot i.
	/// </summary>
	public class ReportPhotoFragment : BaseViewModelFragment<IReportViewModel>
	{
		private CoordinatorLayout _reportPhotoCoordinatorLayout;
		private TextView _addPhotoButton;
		private IDeviceManager _deviceManager;
		private IList<ReportPhotoViewModel> _selectedImageItems;
		/// <summary>
		/// Starts at 310 until GlobalLayoutHandler measures the first image view. Because it is
		/// static, a later instance starts from the last measured width.
		/// </summary>
		private static int _imageWidth = 310;
		private ImageView[] _imageViews;
		private TextView[] _removeButtons;
		private LinearLayout _photoCollectionLayout;		
		/// <summary>
		/// Each instance takes the next number from the static counter, starting at 0, and the
		/// value is only used in log lines.
		/// </summary>
		int fragmentId = lastId++;
		public static int lastId = 0;
		/// <summary>
		/// Static, so it survives the fragment being recreated. OnCreate clears it only on a fresh
		/// start, when there is no saved state, so a recreated fragment still knows the photos were
		/// edited.
		/// </summary>
		private static bool _hasPhotoModified = false;

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			// Photos are optional, so the host's Next button is updated with true as soon as this
			// fragment attaches.
			if (context is ReportProgressActivity progressActivity)
				progressActivity.UpdateNextButton(true);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Console.WriteLine($"ReportPhotoFragment: OnCreate  Id:{fragmentId} ");

			if (savedInstanceState == null)
			{
				_hasPhotoModified = false;
			}
			_deviceManager = BootStrapper.Resolve<IDeviceManager>();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			Console.WriteLine($"ReportPhotoFragment: OnCreateView Id:{fragmentId} ");

			View view = inflater.Inflate(Resource.Layout.fragment_report_photo, container, false);

			// Records the Photo tab as the last tab visited in the report flow.
			ViewModel.LastIssueReportTab = IssueReportTab.Photo;

			// Title
			var titleText = view.FindViewById<TextView>(Resource.Id.titleText);
			titleText.Text = "Photos";

			// Title
			var titleSubText = view.FindViewById<TextView>(Resource.Id.titleSubText);
			titleSubText.Hint = " (optional)";

			// Title
			var subtitleText = view.FindViewById<TextView>(Resource.Id.subtitleText);
			subtitleText.Text = "You don't have to provide these, but it really helps if you can.";

			_addPhotoButton = view.FindViewById<TextView>(Resource.Id.addPhotoButton);
			_addPhotoButton.Text = CommonConstants.Messages.AddPhoto_Button_Title;
			_addPhotoButton.Click += AddPhotoButton_Click;

			var pinsHint = view.FindViewById<TextView>(Resource.Id.pinsHint);
			pinsHint.Text = CommonConstants.Messages.AddPhoto_Hint;

			_reportPhotoCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.report_photo_coordinator_layout);

			var imageViewOne = view.FindViewById<ImageView>(Resource.Id.imageViewOne);
			var imageViewTwo = view.FindViewById<ImageView>(Resource.Id.imageViewTwo);
			var imageViewThree = view.FindViewById<ImageView>(Resource.Id.imageViewThree);

			// Round image for lollipop devices
			AndroidHelpers.RunAsBackwardCompatible(() =>
			{
				imageViewOne.ClipToOutline = true;
				imageViewTwo.ClipToOutline = true;
				imageViewThree.ClipToOutline = true;
			}, null, BuildVersionCodes.Lollipop);

			// Index 0 to 2 here is the slot index used by the remove handlers, AddImage and
			// UpdateAddPhotoButton.
			_imageViews = new[] { imageViewOne, imageViewTwo, imageViewThree };

			var removeButtonOne = view.FindViewById<TextView>(Resource.Id.removeButtonOne);
			removeButtonOne.Click += RemoveButtonOne_Click;

			var removeButtonTwo = view.FindViewById<TextView>(Resource.Id.removeButtonTwo);
			removeButtonTwo.Click += RemoveButtonTwo_Click;

			var removeButtonThree = view.FindViewById<TextView>(Resource.Id.removeButtonThree);
			removeButtonThree.Click += RemoveButtonThree_Click;

			_removeButtons = new[] { removeButtonOne, removeButtonTwo, removeButtonThree };

			// Photo collection
			_photoCollectionLayout = view.FindViewById<LinearLayout>(Resource.Id.photo_collection);

			// Photos
			_selectedImageItems = new List<ReportPhotoViewModel>();
			// The list was just reset, so every view creation reloads all saved photos. Wait
			// blocks until RenderPhotos finishes on the thread pool, so the list is filled before
			// the view is returned.
			Task.Run(async () => await RenderPhotos()).Wait();


			Console.WriteLine("ReportPhotoFragment: OnCreateView - done");

			return view;
		}
		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);
			Console.WriteLine($"ReportPhotoFragment: OnViewCreated Id:{fragmentId} ");

			// Image Width
			_imageViews[0].ViewTreeObserver.GlobalLayout += GlobalLayoutHandler;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			Console.WriteLine($"ReportPhotoFragment: OnSaveInstanceState  Id:{fragmentId} ID:{ViewModel.IssueReport.IssueReportId}  #Photos: {ViewModel.IssueReport.Photos.Count} local {_selectedImageItems.Count}");

			// Photos
			Task.Run(async () => await PopulatePhotos()).Wait();
			Console.WriteLine($"  - ReportPhotoFragment: OnSaveInstanceState-done  Id:{fragmentId} ID:{ViewModel.IssueReport.IssueReportId}  #Photos: {ViewModel.IssueReport.Photos.Count}");
		}
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			Console.WriteLine($"ReportPhotoFragment: OnActivityCreated Id:{fragmentId} ");
		}

		public override void OnStart()
		{
			base.OnStart();
			Console.WriteLine("ReportPhotoFragment: OnStart");

		}
		public override void OnResume()
		{
			base.OnResume();
			Console.WriteLine($"ReportPhotoFragment: OnResume  Id:{fragmentId} ID:{ViewModel.IssueReport.IssueReportId}  #Photos: {ViewModel.IssueReport.Photos.Count}");

		}
		public override async void OnPause()
		{
			base.OnPause();
			Console.WriteLine("ReportPhotoFragment: OnPause");
		}
		public override void OnDestroyView()
		{
			base.OnDestroyView();
			Console.WriteLine("ReportPhotoFragment: OnDestroyView");
		}
		public override void OnDestroy()
		{
			base.OnDestroy();
			Console.WriteLine("ReportPhotoFragment: OnDestroy");
		}
		public override void OnDetach()
		{
			base.OnDetach();
			Console.WriteLine("ReportPhotoFragment: OnDetach");
		}
		private void GlobalLayoutHandler(object sender, EventArgs e)
		{
			Console.WriteLine($"  - ReportPhotoFragment: GlobalLayoutHandler: Id:{fragmentId} {((ViewTreeObserver)sender).IsAlive}  id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
			var viewTreeObserver = (ViewTreeObserver)sender;
			// Unsubscribes first so the handler runs once. For example, a first slot laid out 300
			// px wide makes all three slots 300 px high, so they are square.
			if (viewTreeObserver.IsAlive)
			{
				viewTreeObserver.GlobalLayout -= GlobalLayoutHandler;
				_imageWidth = _imageViews[0].Width;
				foreach (var imageView in _imageViews)
				{
					imageView.LayoutParameters.Height = _imageWidth;
					imageView.RequestLayout();
				}
			}
		}
		public async Task RenderPhotos()
		{
			try
			{

				Console.WriteLine($"ReportPhotoFragment: RenderPhotos: Id:{fragmentId} {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
				// With no saved photos the slots stay as laid out and the list stays empty.
				if (!ViewModel.Photos.Any())
				{
					return;
				}
				else
				{
					foreach (var photo in ViewModel.Photos)
					{
						var uri = Android.Net.Uri.Parse(photo.Url);
						// Passing true means that restoring saved photos does not mark the report
						// as modified. A photo that can't be opened is logged and the rest still load.
						try
						{
							await AddImage(uri, true);
						}
						catch (Exception ex)
						{
							BootStrapper.Resolve<ILoggingManager>().Log("ReportPhotoFragment.RenderPhotos", "Problem rendering photo: " + ex.Message, LogLevel.Error, TrackEventType.IssueReportUpload);
						}
					}
					Console.WriteLine($"  - ReportPhotoFragment: RenderPhotos-done:  Id:{fragmentId} {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
				}
			}
			catch (Java.Lang.SecurityException sex)
			{
				BootStrapper.Resolve<ILoggingManager>().Log("ReportPhotoFragment.RenderPhotos", "Security Exception rendering photos: " + sex.Message, LogLevel.Error, TrackEventType.IssueReportUpload);
			}
			catch (Exception ex)
			{
				BootStrapper.Resolve<ILoggingManager>().Log("ReportPhotoFragment.RenderPhotos", "Problem rendering photos: " + ex.Message, LogLevel.Error, TrackEventType.IssueReportUpload);
			}
		}

		private void RemoveButtonThree_Click(object sender, EventArgs e)
		{
			RemoveButton_Click(2);
		}

		private void RemoveButtonTwo_Click(object sender, EventArgs e)
		{
			RemoveButton_Click(1);
		}

		private void RemoveButtonOne_Click(object sender, EventArgs e)
		{
			RemoveButton_Click(0);
		}

		/// <summary>
		/// Removing shifts later items down. With three photos, removing index 0 moves the old
		/// items 1 and 2 into slots 0 and 1 and clears slot 2. Every removal marks the report as
		/// modified.
		/// </summary>
		private void RemoveButton_Click(int index)
		{
			_hasPhotoModified = true;

			_selectedImageItems.RemoveAt(index);

			for (var x = 0; x < 3; x++)
			{
				var viewModel = x < _selectedImageItems.Count ? _selectedImageItems[x] : null;
				if (viewModel != null)
				{
					var bitmap = viewModel.ImageBitMap;
					var imageView = _imageViews[x];
					if (bitmap != null)
					{
						imageView.SetImageBitmap(bitmap);
					}
					imageView.LayoutParameters.Height = imageView.LayoutParameters.Width;
					imageView.RequestLayout();
					_removeButtons[x].Visibility = ViewStates.Visible;
				}
				else
				{
					_imageViews[x].SetImageBitmap(null);
					_removeButtons[x].Visibility = ViewStates.Gone;
				}
			}

			// Asks the runtime to collect now, so the bitmap that was dropped can be reclaimed.
			GC.Collect();

			// Draws all slots again with _imageWidth and updates the add button for the new count.
			UpdateAddPhotoButton();

			// Logs a REMOVE_PHOTO entry with the host activity; the null-conditional call skips it
			// when the fragment is detached.
			var progress = (ReportProgressActivity)Activity;
			progress?.AddTrackableActivity(new TrackableActivity
			{
				Activity = "REMOVE_PHOTO"
			});
		}

		/// <summary>
		/// The dialog's own click listener does nothing. Each list item carries its own callback,
		/// which does the work and then cancels the dialog.
		/// </summary>
		private void AddPhotoButton_Click(object sender1, EventArgs e1)
		{
			var adapter = new DialogItemAdapter(Context, Android.Resource.Layout.SimpleListItem1);

			var builder = new AlertDialog.Builder(Context);
			builder.SetTitle(string.Empty);
			var listener = new System.EventHandler<DialogClickEventArgs>((senderAlert, args) => { });

			builder.SetAdapter(adapter, listener);
			AndroidHelpers.RunAsBackwardCompatible(() => { builder.SetOnDismissListener(null); }, () => { builder.SetOnCancelListener(null); }, BuildVersionCodes.JellyBeanMr1);



			var dialog = builder.Create();

			adapter.AddListItem("Take a new photo", Resource.Drawable.camera_black, (sender, e) =>
			{
				// The camera path only runs when some activity can handle ACTION_IMAGE_CAPTURE;
				// otherwise the user gets a toast and the error is logged.
				if (IsThereAnAppToTakePictures())
				{
					CheckPermission(true);
				}
				else
				{
					BootStrapper.Resolve<ILoggingManager>().LogWithToast("Could not find camera app.", "ReportPhotoFragment.AddPhotoButton_Click", "No app found for image capture", LogLevel.Error, TrackEventType.IssueReportUpload);
				}

				dialog.Cancel();
			});

			adapter.AddListItem("Select a photo taken earlier", Resource.Drawable.ic_collections_black_24dp, (sender, e) =>
			{
				CheckPermission(false);

				dialog.Cancel();
			});

			dialog.Show();
		}

		/// <summary>
		/// Returns the URLs the report should hold. If nothing changed, the view model is left
		/// alone and its own URLs come back; for example, two restored photos return those two
		/// Urls. Otherwise the local list replaces the view model's photos and its URIs are
		/// returned.
		/// </summary>
		public async Task<IList<string>> PopulatePhotos()
		{
			Console.WriteLine($"ReportPhotoFragment: PopulatePhotos:   Id:{fragmentId} {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count} modified:{_hasPhotoModified}");
			if (!_hasPhotoModified)
			{

				return ViewModel.Photos.Select(n => n.Url).ToList();
			}
			ViewModel.PopulatePhotos(_selectedImageItems);

			return _selectedImageItems.Select(n => n.ImageURL).ToList();
		}

		private bool IsThereAnAppToTakePictures()
		{
			var intent = new Intent(MediaStore.ActionImageCapture);
			// MatchDefaultOnly counts only activities that accept the default category, which are
			// the ones an implicit start can resolve.
			var availableActivities = Activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

			return availableActivities != null && availableActivities.Count > 0;
		}

		private void CheckPermission(bool isForCamera)
		{
			// Runtime permissions exist from API 23. Earlier versions grant them at install, so
			// those go straight to the intent.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				if (isForCamera)
				{
					if (ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.Camera) != Permission.Granted)
					{
						RequestPermissions(AndroidConstants.Camera_Permissions, AndroidConstants.CameraPermissionRequestId);
					}
					else
					{
						TakePicture();
					}
				}
				else
				{
					if (ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.ReadExternalStorage) != Permission.Granted)
					{
						RequestPermissions(AndroidConstants.SelectPhoto_Permissions, AndroidConstants.SelectPhotoPermissionRequestId);
					}
					else
					{
						SelectImage();
					}
				}
			}
			else
			{
				if (isForCamera)
				{
					TakePicture();
				}
				else
				{
					SelectImage();
				}
			}
		}

		/// <summary>
		/// Results for RequestPermissions calls made on this fragment arrive here, told apart by
		/// the request ids passed in CheckPermission.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			switch (requestCode)
			{
				case AndroidConstants.CameraPermissionRequestId:
					{
						// Only the first result is checked, so the first permission in the
						// requested array is the one that decides; an interrupted request has none.
						if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
						{
							TakePicture();
						}
						else
						{
							var camera_snackbar = Snackbar.Make(_reportPhotoCoordinatorLayout, "Camera permission is denied.", Snackbar.LengthShort);
							camera_snackbar.Show();
						}
						break;
					}
				case AndroidConstants.SelectPhotoPermissionRequestId:
					{
						if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
						{
							SelectImage();
						}
						else
						{
							var storage_snackbar = Snackbar.Make(_reportPhotoCoordinatorLayout, "Read external storage permission is denied.", Snackbar.LengthShort);
							storage_snackbar.Show();
						}
						break;
					}
			}
		}

		private void TakePicture()
		{
			try
			{
				var intent = new Intent(MediaStore.ActionImageCapture);
				var activity = Activity as ReportProgressActivity;
				var chosenDir = AndroidConstants.PhotoDirectory;
				// A GUID name gives every capture its own file. The file is kept on the host
				// activity, which receives the camera result because StartActivityForResult is
				// called on it.
				activity.PhotoFragmentFile = new Java.IO.File(chosenDir.Path + "/" + $"{System.Guid.NewGuid()}.jpg");
				// The authority string must match the FileProvider declared for the app, or
				// GetUriForFile throws; the catch below then logs it and shows a toast.
				Android.Net.Uri photoUri = FileProvider.GetUriForFile(Activity.ApplicationContext, "nz.co.selvavan.antenno.android.fileprovider", activity.PhotoFragmentFile);
				// "output" is the MediaStore.EXTRA_OUTPUT key, which tells the camera app to write
				// the full-size image to this content URI.
				intent.PutExtra("output", photoUri);
				Console.WriteLine("ReportPhotoFragment: StartActivityForResult: Camera");
				Activity.StartActivityForResult(intent, AndroidConstants.TakePhotoRequestCode);
			}
			catch (Exception ex)
			{
				BootStrapper.Resolve<ILoggingManager>().LogExceptionWithToast("Error using the camera.", "ReportPhotoFragment.TakePicture", ex, "Unexpected Exception launching camera: " + ex.Message, TrackEventType.IssueReportUpload);
			}
		}


		private void SelectImage()
		{
			Intent intent;
			// From KitKat the document picker is used with a persistable-grant flag, so the chosen
			// URI can be opened again later, as RenderPhotos does with stored Urls.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
			{
				intent = new Intent(Intent.ActionOpenDocument);
				intent.AddFlags(ActivityFlags.GrantPersistableUriPermission);
			}
			else
			{
				intent = new Intent(Intent.ActionGetContent);
			}

			intent.SetType("image/*");
			Console.WriteLine("ReportPhotoFragment: StartActivityForResult: ImageChooser");
			Activity.StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), AndroidConstants.SelectImageRequestCode);
		}


		/// <summary>
		/// isFromViewModel is true when restoring saved photos, so the report is not marked
		/// modified. Any other call sets the flag, and it stays set until the next fresh OnCreate.
		/// isFromAddPhoto only adds a log line.
		/// </summary>
		public async Task AddImage(Android.Net.Uri imageUri, bool isFromViewModel, bool isFromAddPhoto = false)
		{
			Console.WriteLine($"ReportPhotoFragment: AddImage:   Id:{fragmentId} id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");

			_hasPhotoModified = _hasPhotoModified || !isFromViewModel;

			Bitmap image = await AndroidHelpers.LoadAndResizeBitmapAsync(imageUri, Activity.ContentResolver);

			// Any exception here or in the bitmap load skips the Add, so the list and the slots
			// stay in step. RenderPhotos logs such failures per photo.
			ILocation location = RetrieveLocationInfo(imageUri);

			_selectedImageItems.Add(new ReportPhotoViewModel()
			{
				ImageURL = imageUri.ToString(),
				ImageBitMap = image,
				Location = location
			});


			Console.WriteLine($"  - ReportPhotoFragment: AddImage-partial:   Id:{fragmentId} id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
			if (isFromAddPhoto)
			{
				Console.WriteLine($"  - ReportPhotoFragment: AddImage-isFromAddPhoto:  Id:{fragmentId}  id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
			}

			// Slot updates are posted to the UI thread because AddImage can run off it, as it does
			// from RenderPhotos under Task.Run. The new item is last, so a list going from one
			// item to two fills slot 1.
			Activity.RunOnUiThread(() =>
			{
				Console.WriteLine($"  - ReportPhotoFragment: AddImage-UI :  Id:{fragmentId}  id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
				var imageView = _imageViews[_selectedImageItems.Count - 1];
				imageView.SetImageBitmap(image);
				_removeButtons[_selectedImageItems.Count - 1].Visibility = ViewStates.Visible;
				UpdateAddPhotoButton();
				Console.WriteLine($"  - ReportPhotoFragment: AddImage-UI-done :  Id:{fragmentId}  id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
			});

			GC.Collect();

			Console.WriteLine($"  - ReportPhotoFragment: AddImage-done:  Id:{fragmentId}  id: {ViewModel.IssueReport.IssueReportId} #Already: {ViewModel.IssueReport.Photos.Count} local:{_selectedImageItems.Count}");
		}

		/// <summary>
		/// Returns early when the fragment is not attached. Otherwise it redraws every slot: empty
		/// slots get zero height and no bitmap, and filled slots are _imageWidth high with a
		/// visible remove button.
		/// </summary>
		private void UpdateAddPhotoButton()
		{
			if (!IsAdded)
			{
				return;
			}
			for (var x = 0; x < 3; x++)
			{
				var viewModel = x < _selectedImageItems.Count ? _selectedImageItems[x] : null;
				if (viewModel == null)
				{
					_imageViews[x].SetImageBitmap(null);
					_removeButtons[x].Visibility = ViewStates.Gone;
					_imageViews[x].LayoutParameters.Height = 0;
				}
				else
				{
					_imageViews[x].SetImageBitmap(_selectedImageItems[x].ImageBitMap);
					_imageViews[x].LayoutParameters.Height = _imageWidth;
					_removeButtons[x].Visibility = ViewStates.Visible;
					Console.WriteLine($"LayoutParameters.Height: {_imageViews[x].LayoutParameters.Height}");
				}
				_imageViews[x].RequestLayout();
			}
			// At ReportPhoto_MaxCount photos the button is disabled and greyed out; below that it
			// is enabled and shown in the app's yellow.
			if (_selectedImageItems.Count < CommonConstants.Validations.ReportPhoto_MaxCount)
			{
				_addPhotoButton.Enabled = true;
				_addPhotoButton.SetBackgroundColor(new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.antenno_yellow)));
			}
			else
			{
				_addPhotoButton.Enabled = false;

				_addPhotoButton.SetBackgroundColor(Color.LightGray);
			}

			if (_selectedImageItems.Any())
			{
				// Compares the measured height with the photo count, so the strip grows to wrap
				// content when a photo arrives and collapses to zero when the last one is removed.
				if (_photoCollectionLayout.Height == 0)
				{
					_photoCollectionLayout.LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
				}
			}
			else
			{
				if (_photoCollectionLayout.Height > 0)
				{
					_photoCollectionLayout.LayoutParameters.Height = 0;
				}
			}
		}

		/// <summary>
		/// Reads GPS coordinates from the image's EXIF data and returns null when GetLatLong finds
		/// none. If the report has no valid location yet, the photo's coordinates become the report
		/// location, with the source set to Photo.
		/// </summary>
		private ILocation RetrieveLocationInfo(Android.Net.Uri imageUri)
		{
			Stream input = null;
			try
			{
				input = Activity.ContentResolver.OpenInputStream(imageUri);

				var imageExif = new ExifInterface(input);
				var latLong = imageExif.GetLatLong();

				if (latLong != null)
				{
					double latitude = latLong[0];
					double longitude = latLong[1];

					if (!ViewModel.IsLocationDataValid)
					{
						ViewModel.PopulateLocationDetail(null, null, null, latitude, longitude, null, LocationSource.Photo);
					}

					return new Location
					{
						Lat = latitude,
						Lng = longitude
					};
				}
			}
			finally
			{
				// Runs even when EXIF parsing throws, so the stream is always closed; the
				// exception still reaches the caller.
				input?.Close();
			}

			return null;
		}
	}
	
}
