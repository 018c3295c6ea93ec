using System;

using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Plugin.Color;
using AndroidX.Core.Content;

namespace IxveVik.Droid.Bindings
{
    public class ViewColorFilterBinding : MvxTargetBinding
    {
        public const string BindingName = "ViewColor";

        public override Type TargetType => typeof(View);

        public override MvxBindingMode DefaultMode => MvxBindingMode.Default;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<View>(
                BindingName, view => new ViewColorFilterBinding(view));

        public ViewColorFilterBinding(View view) : base(view)
        {
        }

        /// <summary>
        /// Accepts either a resolved Color or a colour resource id. Null, any other value type or a
        /// view without a background leaves the background unchanged.
        /// </summary>
        public override void SetValue(object value)
        {
            if (Target is View view && value != null && view.Background != null)
            {
                // Tints a fresh copy of the background. Mutate keeps the filter from spreading to
                // other views that share the same constant state.
                var background = view.Background.GetConstantState().NewDrawable().Mutate();
                if (value is Android.Graphics.Color color)
                {
                    background.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
                }
                else if (value is int colorResourceId)
                {
                    var resourceColor =  new Android.Graphics.Color(ContextCompat.GetColor(view.Context, colorResourceId));
                    background.SetColorFilter(resourceColor, PorterDuff.Mode.SrcAtop);
                }
                // Reassigned even when the value matched neither colour branch, in which case it
                // is an untinted copy.
                view.Background = background;
            }
        }
    }
}
