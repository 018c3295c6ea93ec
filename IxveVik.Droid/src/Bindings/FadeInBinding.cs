/*
 * Binds a bool to a View's visibility with a fade. True makes the view visible and plays the
 * fade_in animation; false plays fade_out and then hides the view with Gone, which also gives up
 * its layout space.
 */
using Android.Views;
using Android.Views.Animations;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace IxveVik.Droid.Bindings;

public class FadeInBinding : MvxTargetBinding<View, bool>
{
    public static void Register(IMvxTargetBindingFactoryRegistry registry)
    {
        // The binding is registered for every View under the name FadeIn, so any view in a layout
        // can bind a bool to it.
        registry.RegisterCustomBindingFactory<View>("FadeIn", (View view) => new FadeInBinding(view));
    }

    public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

    public FadeInBinding(View view) : base(view)
    {
    }

    protected override void SetValue(bool value)
    {
        if (value)
        {
            Target.Visibility = ViewStates.Visible;
            Target.StartAnimation(AnimationUtils.LoadAnimation(Target.Context, Resource.Animation.fade_in));
        }
        else
        {
            Target.StartAnimation(AnimationUtils.LoadAnimation(Target.Context, Resource.Animation.fade_out));
            Target.Visibility = ViewStates.Gone;
        }
    }
}
