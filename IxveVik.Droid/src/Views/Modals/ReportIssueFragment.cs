/*
 * Lets the user attach a file or photo to an issue report. Tapping the attachment image shows an
 * action sheet. The file choice checks and, if needed, requests storage read permission, then
 * opens the system content picker; the camera choice is handed to the view model's command. The
 * picked file comes back through OnActivityResult, is matched by request code, is resolved to a
 * path by FilePickerHelper and is passed to the view model's HandleFile.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using CheeseBind;
using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using IxveVik.Droid.Views.Modals;
using Java.IO;
using Android.Net;
using Android.Provider;
using Xamarin.Essentials;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using TALNENOR.ViewModels.ViewModels.Common;
using IxveVik.Droid.Handlers;
using static Google.Android.Material.BottomSheet.BottomSheetBehavior;
using Google.Android.Material.BottomSheet;
using IxveVik.Droid.Views.Base;
using Android.Widget;
using AlertDialog = Android.App.AlertDialog;
using MvvmCross.ViewModels;
using TALNENOR.ViewModels.ViewModels.Home;
using AndroidX.Core.Net;
using Android.Content.PM;

namespace IxveVik.Droid.Views.Modals
{
	public class ReportIssueFragment : BaseFragment<ReportIssueViewModel>
	{
		protected override int LayoutId => Resource.Layout.fragment_report_issue;
		#region UI Elements
		[BindView(Resource.Id.addAttachementCTA)]
		ImageView addAttachementCTA;
		
		#endregion

		#region Constants
		/// <summary>
		/// Intent type
		/// </summary>
		private const string IntentType = "*/*";

		/// <summary>
		/// Request code for the file picker; OnActivityResult only compares against it to recognise
		/// this fragment's picker result.
		/// </summary>
		private const int PickFileResultCode = 8778;
		#endregion

		/// <summary>
		/// Forwards the results to Xamarin.Essentials so an awaited Permissions.RequestAsync call
		/// can complete.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
							Bundle savedInstanceState)
		{
			var result = base.OnCreateView(inflater, container, savedInstanceState);

			addAttachementCTA.Click += AddAttachementCTAClick;

			return result;
		}

		public override void OnDestroy()
		{
			#region UI Elements

			if (addAttachementCTA != null)
			{
				addAttachementCTA.Click -= AddAttachementCTAClick;
			}

			#endregion
			base.OnDestroy();
		}

		/// <summary>
		/// Exceptions from the action sheet or the chosen action are caught here, since an async
		/// void handler would otherwise let them escape to the UI thread, and shown as an error
		/// toast.
		/// </summary>
		private async void AddAttachementCTAClick(object sender, EventArgs e)
		{
            try
            {
				var res = await DialogHelper.ShowPhotoPickerActionSheet();
				// The chosen label is compared with the translated resource strings, so the action
				// sheet must return exactly those strings; any other result does nothing.
				if(res == TALNENOR.Content.Translations.Resources.ReportIssue_ActionSheet_File)
                {
					OpenFilePicker(this, e);
				} 
                else if(res == TALNENOR.Content.Translations.Resources.ReportIssue_ActionSheet_Camera)
                {
					ViewModel.AddAttachmentCommand.Execute();
				}
			} catch(Exception)
            {
				DialogHelper.ShowErrorToast(TALNENOR.Content.Translations.Resources.Error_General_Message);
            }
		}


		/// <summary>
		/// Permission is requested only when the check does not already report Granted; a refusal
		/// shows a toast and no picker opens.
		/// </summary>
		protected virtual async void OpenFilePicker(object sender, EventArgs e)
		{
			// Check permission first
			var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.StorageRead>();
			}

			if (status != PermissionStatus.Granted)
			{
				DialogHelper.ShowErrorToast(TALNENOR.Content.Translations.Resources.Error_Permission_Storage);
				return;
			}

			// GetContent with the openable category and the any-type filter offers only items that
			// can be opened as a stream, of any MIME type.
			var intent = new Intent(Intent.ActionGetContent);
			intent.SetType(IntentType);
			intent.AddCategory(Intent.CategoryOpenable);

			StartActivityForResult(intent, PickFileResultCode);
		}

		/// <summary>
		/// data or its Uri may be null. Any exception from resolving the path or handling the file
		/// is written to the console and otherwise dropped.
		/// </summary>
		protected void OnIntentResult(Intent data)
		{
			try
			{
				var realPath = FilePickerHelper.GetUriRealPathAboveKitkat(this.Context, data?.Data);
				ViewModel?.HandleFile(realPath);
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Only an OK result carrying the picker's request code is handled; the base call runs for
		/// every result.
		/// </summary>
		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			if (requestCode == PickFileResultCode && resultCode == (int)Android.App.Result.Ok)
				OnIntentResult(data);
			base.OnActivityResult(requestCode, resultCode, data);
		}
	}
}
