/*
 * Android application entry point: the MvvmCross base class runs startup with Setup and App, and
 * OnCreate then gives this application to the current-activity and dialog plugins and starts App
 * Center analytics and crash reporting.
 */
using System;
using Android.App;
using MvvmCross.Platforms.Android.Views;
using Plugin.CurrentActivity;
using Acr.UserDialogs;
using TALNENOR;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace IxveVik.Droid.Startup
{
    [Application]
	public class MainApplication : MvxAndroidApplication<Setup, App>
	{
		public MainApplication(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();

			CrossCurrentActivity.Current.Init(this);
			UserDialogs.Init(this);
			AppCenter.Start("<APP_CENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));
		}
	}
}
