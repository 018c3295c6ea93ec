/*
 * WebView client that keeps navigation inside the WebView and reports each finished page URL
 * through the optional OnUrlChanged callback.
 */
using System;
using Android.Runtime;
using Android.Webkit;

namespace IxveVik.Droid.Handlers;

public class NoBrowserRedirectionWebViewClient : WebViewClient
{
    public Action<string> OnUrlChanged { get; set; } 

    public NoBrowserRedirectionWebViewClient()
    {
    }

    protected NoBrowserRedirectionWebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
    {
        Console.WriteLine($"WebViewClient ShouldOverrideUrlLoading {request.Url}");

        // Returning true tells the WebView the host has handled the request; the load itself comes
        // from this LoadUrl call on the same view.
        view.LoadUrl(request.Url.ToString());
        return true;
    }

    public override void OnPageFinished(WebView? view, string? url)
    {
        base.OnPageFinished(view, url);
        OnUrlChanged?.Invoke(url);
        Console.WriteLine("WebViewClient OnPageFinished " + url);
    }
}
