/*
 * Shows or hides a view with a slide animation driven by a bound bool. True makes the view visible
 * and plays slide_up. False plays slide_down and hides the view only when that animation ends.
 */
using Android.Views;
using Android.Views.Animations;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Plugin.Color;

namespace IxveVik.Droid.Bindings
{
	public class SlidingBinding : MvxTargetBinding<View, bool>
	{
        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<View>(
                "Sliding", view => new SlidingBinding(view));

		public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

		public SlidingBinding(View view) : base(view)
		{
		}

		protected override void SetValue(bool value)
		{
            if (value) {
                // Visibility is set before the animation starts, because an animation on a view
                // that is gone or invisible would not be seen.
                Target.Visibility = ViewStates.Visible;
                Target.StartAnimation(AnimationUtils.LoadAnimation(Target.Context, Resource.Animation.slide_up));
            }
            else {
                // The view stays visible while it slides down and is set to Gone, which takes it
                // out of the layout, once the animation ends.
                var animation = AnimationUtils.LoadAnimation(Target.Context, Resource.Animation.slide_down);
                animation.AnimationEnd += (sender, e) => Target.Visibility = ViewStates.Gone;
                Target.StartAnimation(animation);
            }
		}
	}
}
