/*
 * Builds SkiaSharp canvas views that paint color gradients from presets or from a single color.
 * Each view keeps a map from stop position to color and redraws through the shared DrawSKGradient
 * routine on every paint, with transparent as the clear color. The factory methods pick the
 * direction, the blur flag and where the stops come from.
 */
using System.Collections.Generic;
using SkiaSharp;
using Android.Content;
using TALNENOR.Models.ColorPresets;
using SkiaSharp.Views.Android;
using TALNENOR.ViewModels.Helpers;

namespace IxveVik.Droid.Handlers;

public static class AndroidColorPresetHandler
{
    public class GradientCanvasView : SKCanvasView
    {
        private readonly bool isGradientHorizontal;
        private readonly bool isBorderBlurEffect;
        private Dictionary<float, SKColor> colorPositionsDictionary;

        private readonly SKColor clearColor = SKColors.Transparent;

        public GradientCanvasView(Context context, Preset preset, bool isGradientHorizontal, bool isBorderBlurEffect)
            : base(context)
        {
            // When the preset cannot be turned into stops, the constructor returns early. That
            // leaves the map null and both flags false, so OnPaintSurface draws nothing.
            if (ColorPresetsHandler.PrepareSKGradientFromPreset(preset, isBorderBlurEffect, out var positionToColors) is false)
                return;
            this.isGradientHorizontal = isGradientHorizontal;
            this.isBorderBlurEffect = isBorderBlurEffect;
            colorPositionsDictionary = positionToColors;
        }

        public GradientCanvasView(Context context, Dictionary<float, SKColor> positionToColors, bool isGradientHorizontal)
            : base(context)
        {
            this.isGradientHorizontal = isGradientHorizontal;
            this.colorPositionsDictionary = positionToColors;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            if (colorPositionsDictionary is null || colorPositionsDictionary.Keys.Count is not 0 && colorPositionsDictionary.Keys.Count != colorPositionsDictionary.Values.Count)
                return;

            // Width and height come from the surface info on each paint, so the gradient follows
            // the view's current pixel size.
            ColorPresetsHandler.DrawSKGradient(e.Surface, e.Info.Width, e.Info.Height, colorPositionsDictionary, isGradientHorizontal, isBorderBlurEffect, clearColor);
        }
    }

    public static SKCanvasView CreateVerticalColorGradient(Context context, Preset preset, bool isBlurBorder)
    {
        return new GradientCanvasView(context, preset, false, isBlurBorder);
    }

    public static SKCanvasView CreateHorizontalColorGradient(Context context, Preset preset, bool isBlurBorder)
    {
        return new GradientCanvasView(context, preset, true, isBlurBorder);
    }

    /// <summary>
    /// Returns null for a hex string that does not parse. For example, #FF0000 gives red with alpha
    /// 0 at position 0, rising to alpha 255 at position 1.
    /// </summary>
    public static SKCanvasView CreateVerticalUnicolorGradient(Context context, string colorhex)
    {
        if (!SKColor.TryParse(colorhex, out var skColor))
            return null;

        var colorsPositions = new Dictionary<float, SKColor>
        {
            { 0, skColor.WithAlpha(0) },
            { 1, skColor.WithAlpha(255) },
        };

        return new GradientCanvasView(context, colorsPositions, false); ;
    }
}
