/*
 * Fragment counterpart of the activity base. OnCreateView inflates LayoutId through MvvmCross
 * binding inflation, so bindings attach to this fragment's view model, and then binds Cheeseknife
 * fields against that view. SubscribeToPropertyChanged and OnDestroy mirror the activity base, and
 * SetFragment swaps a child fragment into a container.
 */
using System;
using System.ComponentModel;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using CheeseBind;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace IxveVik.Droid.Views.Base
{
	public abstract class BaseFragment<T> : MvxFragment<T> where T : MvxViewModel
	{
		private IDisposable propertyChangedToken;

		protected abstract int LayoutId { get; }

		protected bool UsesCheeseknife { get; private set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// The view is inflated with no parent and not attached; the fragment framework
			// attaches the returned view itself.
			var view = this.BindingInflate(LayoutId, null);
			// Binding happens here for every fragment, so once a view has been created, OnDestroy
			// resets Cheeseknife.
			InjectCheese(view);
			return view;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			propertyChangedToken?.Dispose();

			if (UsesCheeseknife)
				Cheeseknife.Reset(this);
		}

		protected void SubscribeToPropertyChanged()
		{
			propertyChangedToken = ViewModel.WeakSubscribe(OnViewModelPropertyChanged);
		}

		protected virtual void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		protected void InjectCheese(View view)
		{
			Cheeseknife.Bind(this, view);
			UsesCheeseknife = true;
		}

		/// <summary>
		/// A null fragment is ignored. Committing with state loss lets the replace go through even
		/// after state was saved, but that change may not be restored later.
		/// </summary>
		protected void SetFragment(int frameLayoutToReplace, Fragment fragment)
		{
			if (fragment != null)
			{
				var ft = ChildFragmentManager?.BeginTransaction();
				ft?.Replace(frameLayoutToReplace, fragment);

				ft?.CommitAllowingStateLoss();
			}
		}

		protected virtual void FragmentAppeared() { }
	}
}
