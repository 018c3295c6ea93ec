/*
 * Turns a bound BookingStatus into a text weight on a TextView. Active gives bold text and every
 * other status gives normal text, while values that are not a BookingStatus leave the typeface as
 * it is.
 */
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Bindings
{
    public class StyleTextViewBinding : MvxTargetBinding
    {
        public const string BindingName = "BookingStatusToStyle";

        public override Type TargetType => typeof(TextView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.Default;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<TextView>(
                BindingName, view => new StyleTextViewBinding(view));

        public StyleTextViewBinding(object target) : base(target)
        {
        }

        public override void SetValue(object value)
        {
            if (Target is TextView textView && value != null)
            {
                // The type match lets only a real BookingStatus through, so a value of another
                // type, such as the status name as a string, is ignored.
                if (value is BookingStatus bookingStatus)
                {
                    // Active is the only status that changes weight; for example, Booked and
                    // InProgress both map to Normal.
                    var style = bookingStatus == BookingStatus.Active
                        ? Android.Graphics.TypefaceStyle.Bold
                        : Android.Graphics.TypefaceStyle.Normal;

                    // A typeface created from the current one keeps the font family and changes
                    // only the style, so a bold typeface goes back to normal weight.
                    textView.SetTypeface(Android.Graphics.Typeface.Create(textView.Typeface, style), style);
                }
            }
        }
    }
}
