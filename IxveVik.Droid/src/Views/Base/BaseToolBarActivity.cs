/*
 * Activity base with a support toolbar. On every start it binds the toolbar view through
 * Cheeseknife if that has not happened yet, installs it as the action bar with a back chevron
 * shown when CanGoBack is true, and sets the title from ToolBarTitle or, when that is null, the
 * activity title. The up button runs OnBackRequested, which finishes the activity by default.
 */
using AndroidX.AppCompat.Widget;
using IxveVik.Droid.Views.Onboarding;
using CheeseBind;
using MvvmCross.ViewModels;
using static Android.Views.View;

namespace IxveVik.Droid.Views.Base
{
	public abstract class BaseToolBarActivity<T> : BaseActivity<T> where T : MvxViewModel
	{
		[BindView(Resource.Id.toolbar)]
		protected Toolbar Toolbar
		{
			get; set;
		}

		protected virtual bool CanGoBack { get; } = true;

		protected virtual string ToolBarTitle { get; }

		public override bool OnSupportNavigateUp()
		{
			OnBackRequested();
			// The base result is ignored, and up is always reported as handled.
			base.OnSupportNavigateUp();
			return true;
		}

		protected override void OnStart()
		{
			base.OnStart();
			InitToolbar();
			SetTitle(ToolBarTitle ?? Title);
		}

		protected void SetTitle(string text)
		{
			if(SupportActionBar != null)
				SupportActionBar.Title = text;
		}

		protected void HideToolbar() => ChangeToolbarState(Android.Views.ViewStates.Gone);
		protected void ShowToolbar() => ChangeToolbarState(Android.Views.ViewStates.Visible);

		protected void HideGoBackArrow()
		{
			SupportActionBar?.SetDisplayHomeAsUpEnabled(false);
		}

		protected void InitToolbar()
		{
			// OnStart runs again each time the activity comes back to the foreground, so this
			// guard keeps the binding to a single pass.
			if(!UsesCheeseknife)
				InjectCheese();

			if (Toolbar != null)
			{
				SetSupportActionBar(Toolbar);
				SupportActionBar.SetDisplayHomeAsUpEnabled(CanGoBack);
				SupportActionBar.SetDisplayShowHomeEnabled(CanGoBack);
				SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_chevron_left);
			}
		}

		private void ChangeToolbarState(Android.Views.ViewStates newState)
		{
			if (Toolbar != null)
				Toolbar.Visibility = newState;
		}
	}
}
