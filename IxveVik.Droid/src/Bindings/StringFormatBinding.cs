/*
 * Treats a TextView's current text as a format string and fills it with the bound value. A single
 * string fills {0}, and a string array fills {0}, {1} and so on in order. For example, text "{0}
 * of {1}" with ["2", "5"] becomes "2 of 5". Values of other types are ignored.
 */
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace IxveVik.Droid.Bindings
{
	public class StringFormatBinding : MvxTargetBinding
    {
        public const string BindingName = "StringFormat";

        public override Type TargetType => typeof(TextView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.Default;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<TextView>(
                BindingName, view => new StringFormatBinding(view));

		public StringFormatBinding(object target) : base(target)
		{
		}

		public override void SetValue(object value)
		{
			if (Target is TextView textView && value != null)
			{
				if (value is string || value is string[])
				{
					textView.Text = value is string[] values
						? string.Format(textView.Text, values)
						: string.Format(textView.Text, value);
				}
			}
		}
	}
}
