/*
 * Adds a dimming overlay to fragments whose layout contains a FrameLayout with the id
 * overlayContainer. When the view is created with that overlay invisible, it is shown and faded to
 * half opacity after a short delay, and a tap hides it again. The overlayDismissed flag keeps a
 * tapped overlay from coming back on resume, and destroying the view hides it.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace IxveVik.Droid.Views.Base
{
	public abstract class BaseOverlayFragment<T> : BaseFragment<T> where T : MvxViewModel
	{
		private FrameLayout overlay;
		/// <summary>
		/// Set only by a tap. It belongs to the fragment instance, so it survives the view being
		/// recreated.
		/// </summary>
		private bool overlayDismissed;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = base.OnCreateView(inflater, container, savedInstanceState);
			overlay = view.FindViewById<FrameLayout>(Resource.Id.overlayContainer);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// DisplayOverlay is started without being awaited, so view creation carries on and the
			// fade begins about 300 ms later.
			if (overlay != null && overlay.Visibility == ViewStates.Invisible)
			{
				DisplayOverlay();
				overlay.Click += OverlayClick;
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			// On resume an overlay still pending is shown at once at 0.5 alpha, with no fade; one
			// the user dismissed stays hidden.
			if (overlay != null && overlay.Visibility == ViewStates.Invisible && !overlayDismissed)
				DisplayOverlayWithoutAnimation();
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			RemoveOverlay();
		}

		public override void OnDestroy()
		{
			if (overlay != null)
				overlay.Click -= OverlayClick;
			base.OnDestroy();
		}

		private void OverlayClick(object sender, EventArgs e)
		{
			RemoveOverlay();
			overlayDismissed = true;
		}

		private void RemoveOverlay()
		{
			if (overlay != null)
			{
				// Alpha is reset to 0 as well as the visibility, so the next display starts from
				// fully transparent.
				overlay.Alpha = 0;
				overlay.Visibility = ViewStates.Invisible;
			}
		}

		private async Task DisplayOverlay()
		{
			if (overlay != null)
			{
				overlay.Visibility = ViewStates.Visible;
				overlay.Alpha = 0;

				// The overlay stays visible at alpha 0 for 300 ms, then fades to 0.5 over 1000 ms.
				await Task.Delay(300);

				overlay.Animate().Alpha(0.5f).SetDuration(1000).Start();
			}
		}

		/// <summary>
		/// Only called after OnResume has checked that overlay is not null.
		/// </summary>
		private void DisplayOverlayWithoutAnimation()
		{
			overlay.Visibility = ViewStates.Visible;
			overlay.Alpha = 0.5f;
		}
	}
}
