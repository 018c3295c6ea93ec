/*
 * Loads an image from a bound URL string into an ImageView with Glide. Two binding names are
 * registered. ImageUrl does a plain load, and RoundedImageUrl passes a circle-crop RequestOptions
 * that MakeGlideLoad applies to the request. On each new value, SetValue wraps the string in a
 * GlideUrl through TransformUrl and starts the load. Null or empty strings are ignored, so the
 * view keeps the image it already shows.
 */
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Model;
using Bumptech.Glide.Request;

using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using Java.Lang;

namespace IxveVik.Droid.Bindings
{
    public class GlideImageUrlBinding : MvxTargetBinding<ImageView, string>
    {
        private const string GlideImageUrlBindingName = "ImageUrl";

        private const string GlideRoundedImageUrlBindingName = "RoundedImageUrl";

        /// <summary>
        /// Null for the ImageUrl binding and set only in the constructor, so each binding instance
        /// keeps one fixed set of options.
        /// </summary>
        private readonly RequestOptions? options;

        public override MvxBindingMode DefaultMode => MvxBindingMode.Default;

        public static void RegisterGlideImageUrl(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<ImageView>(
                GlideImageUrlBindingName, view => new GlideImageUrlBinding(view));

        public static void RegisterGlideRoundedImageUrl(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<ImageView>(
                GlideRoundedImageUrlBindingName, view => new GlideImageUrlBinding(view, RequestOptions.CircleCropTransform()));

        public GlideImageUrlBinding(ImageView view, RequestOptions? requestOptions = null) : base(view)
            => options = requestOptions;

        /// <summary>
        /// Java.Net.URL throws when it cannot parse the string as a URL, so a malformed value fails
        /// here before Glide is called.
        /// </summary>
        public static GlideUrl TransformUrl(string rawUrl) => new GlideUrl(new Java.Net.URL(rawUrl));

        protected virtual void MakeGlideLoad(ImageView view, GlideUrl url)
        {
            if (options == null)
            {
                Glide.With(view.Context).Load(url).Into(view);
            }
            else
            {
                Glide.With(view.Context).Load(url).Apply(options).Into(view);
            }
        }

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value)) {
                MakeGlideLoad(Target, TransformUrl(value));
            }
        }
    }
}
