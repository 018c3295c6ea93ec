/*
 * Sets a TextView's text colour from a colour resource id bound as an int. SetValue resolves the
 * id with ContextCompat.GetColorStateList against the view's context, so a selector resource gives
 * state-dependent colours. A value that is not an int, or a target that is not a TextView, leaves
 * the colour unchanged.
 */
using System;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace IxveVik.Droid.Bindings
{
    public class ResTextColorBinding: MvxTargetBinding
    {
        public const string BindingName = "ResTextColor";
        
        public override Type TargetType => typeof(TextView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<TextView>(
                BindingName, view => new ResTextColorBinding(view));

        public ResTextColorBinding(TextView view) : base(view)
        {
        }

        public override void SetValue(object value)
        {
            if (Target is TextView textView && value != null && value is int resId)
            {
                textView.SetTextColor(ContextCompat.GetColorStateList(textView.Context, resId));
            }
        }
    }
}
