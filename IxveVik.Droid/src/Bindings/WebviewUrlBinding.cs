/*
 * Drives a WebView from a bound URL string and reloads only when the page part of the URL changes.
 * SetValue strips any fragment from both the new value and the view's current URL. If they differ,
 * the whole URL is loaded. Otherwise only the fragment is pushed into the loaded page through
 * JavaScript, so the page moves to it without reloading.
 */
using Android.Webkit;

using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using System.Text.RegularExpressions;
using System;

namespace IxveVik.Droid.Bindings
{
    public class WebviewUrlBinding : MvxTargetBinding<WebView, string>
    {
        public const string Name = "Url";

        public static void Register(IMvxTargetBindingFactoryRegistry registry)
            => registry.RegisterCustomBindingFactory<WebView>(
                Name, webview => new WebviewUrlBinding(webview));

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public WebviewUrlBinding(WebView webview) : base(webview)
        {
        }

        protected override void SetValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var webView = Target;
                // JavaScript must be enabled, or the javascript: URL used for fragment changes
                // will not run.
                webView.Settings.JavaScriptEnabled = true;
                var fragment = Regex.Match(value, "#.*")?.Value;
                // Url is null before any page has loaded, so an empty string is compared instead.
                var currentUrl = Regex.Replace(webView.Url ?? string.Empty, "#.*", string.Empty);

                if (Regex.Replace(value, "#.*", string.Empty) != currentUrl)
                {
                    Console.WriteLine("WebviewUrlBinding SetValue " + value);
                    webView.LoadUrl(value);
                }
                else if (fragment != null)
                {
                    var fragmentValue = fragment.Length > 1
                        ? fragment.Substring(1)
                        : string.Empty;
                    // Backslashes are escaped before quotes so that the backslashes added for
                    // quotes are not doubled. For example, fragment a'b becomes a\'b inside the
                    // single-quoted script string.
                    var escapedFragment = fragmentValue.Replace("\\", "\\\\").Replace("'", "\\'");
                    webView.LoadUrl("javascript:window.location.hash='" + escapedFragment + "'");
                }
            }
        }
    }
}
