/*
 * Hosts a WebView whose client reports URL changes back to the view model. OnCreate binds the view
 * and wires the client once. OnStart sets up the toolbar and title from the view model each time
 * the activity starts.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using TALNENOR.ViewModels.ViewModels.Common;
using IxveVik.Droid.Handlers;
using IxveVik.Droid.Helpers;
using IxveVik.Droid.Views.Base;
using CheeseBind;

namespace IxveVik.Droid.Views.Common
{
    [Activity]
    public class InAppWebViewActivity : BaseToolBarActivity<InAppWebViewModel>
    {
        [BindView(Resource.Id.inAppWebView_wvContent)]
        private WebView webView;
        
        protected override int LayoutId => Resource.Layout.activity_in_app_web_view;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            InjectCheese();

            var noBrowserWebViewClient = new NoBrowserRedirectionWebViewClient();
            noBrowserWebViewClient.OnUrlChanged = OnUrlChanged;

            webView.Settings.DomStorageEnabled = true;
            
            webView.SetWebViewClient(noBrowserWebViewClient);
        }

        protected override void OnStart()
        {
            base.OnStart();
            
            InitToolbar();
            SetTitle(ViewModel.Title);
        }

        void OnUrlChanged(string url)
        {
            if (ViewModel == null)
                return;

            // Only a URL that differs from the view model's current one is forwarded, so
            // UpdateUrlCommand is not re-run for the same address.
            if (!string.Equals(ViewModel?.Url, url)) 
                ViewModel.UpdateUrlCommand.Execute(url);
        }
    }
}
