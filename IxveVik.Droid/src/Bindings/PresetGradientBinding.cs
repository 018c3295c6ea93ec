/*
 * Draws a colour preset as a SkiaSharp gradient inside a ViewGroup. Register adds three binding
 * names that differ only in the two flags passed to the constructor, and no name pairs a vertical
 * gradient with a blur border. On each new preset, SetValue clears the group and adds one canvas
 * built by AndroidColorPresetHandler. It picks the horizontal or vertical builder from the stored
 * flag.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using TALNENOR.Models.ColorPresets;
using IxveVik.Droid.Handlers;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using SkiaSharp.Views.Android;

namespace IxveVik.Droid.Bindings
{
    public class PresetGradientBinding : MvxTargetBinding<ViewGroup, Preset>
    {
        private bool isHorizontalGradient;

        private bool isBlurBorder;

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<ViewGroup>(
                "HorizontalGradient", view => new PresetGradientBinding(view, true, false));

            registry.RegisterCustomBindingFactory<ViewGroup>(
                "VerticalGradient", view => new PresetGradientBinding(view, false, false));
            
            registry.RegisterCustomBindingFactory<ViewGroup>(
                "HorizontalBlurBorder", view => new PresetGradientBinding(view, true, true));
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public PresetGradientBinding(ViewGroup viewGroup, bool isHorizontal, bool isBlurBorder) : base(viewGroup)
        {
            isHorizontalGradient = isHorizontal;
            this.isBlurBorder = isBlurBorder;
        }

        protected override void SetValue(Preset value)
        {
            // A null preset leaves the current gradient in place instead of clearing it.
            if (value == null) return;
            
            // Clearing first keeps a single gradient view in the group. Without it, every update
            // would stack another canvas on top of the last.
            Target?.RemoveAllViews();
            SKCanvasView gradientView = isHorizontalGradient
                ? AndroidColorPresetHandler.CreateHorizontalColorGradient(Target?.Context, value, isBlurBorder)
                : AndroidColorPresetHandler.CreateVerticalColorGradient(Target?.Context, value, isBlurBorder);
            Target?.AddView(gradientView);
        }
    }
}
