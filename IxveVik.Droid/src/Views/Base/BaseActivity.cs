/*
 * Base for MvvmCross activities: OnCreate inflates the layout that a subclass names through
 * LayoutId, and OnDestroy undoes whatever the optional helpers set up. Subclasses call
 * SubscribeToPropertyChanged to send view-model changes to OnViewModelPropertyChanged through a
 * weak subscription, and call InjectCheese to bind annotated view fields. The token and the
 * UsesCheeseknife flag tell OnDestroy what to release.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Views;
using TALNENOR.Models.Models.Error;
using IxveVik.Droid.Extensions;
using CheeseBind;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace IxveVik.Droid.Views.Base
{
	[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public abstract class BaseActivity<T> : MvxAppCompatActivity<T> where T : MvxViewModel
	{
		private IDisposable propertyChangedToken;

		protected abstract int LayoutId { get; }

		protected bool UsesCheeseknife { get; private set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(LayoutId);
            // This runs for every subclass after the window is created, so it takes effect in
            // place of any WindowSoftInputMode declared on the activity attribute.
            Window.SetSoftInputMode(SoftInput.AdjustResize);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			propertyChangedToken?.Dispose();

			if (UsesCheeseknife)
				Cheeseknife.Reset(this);
		}

		protected void SubscribeToPropertyChanged()
		{
			// ViewModel is set by base.OnCreate, so subclasses call this only after it.
			propertyChangedToken = ViewModel.WeakSubscribe(OnViewModelPropertyChanged);
		}

		protected virtual void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		protected void InjectCheese()
		{
			Cheeseknife.Bind(this);
			UsesCheeseknife = true;
		}

		/// <summary>
		/// The default back action finishes the activity; subclasses override it to go somewhere
		/// else.
		/// </summary>
		public virtual void OnBackRequested()
		{
			Finish();
		}
	}
}
