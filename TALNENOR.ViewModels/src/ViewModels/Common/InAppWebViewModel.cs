/*
 * Web page view model whose close anchor is "#close_webview"; all other behaviour comes from the
 * base class.
 */
namespace TALNENOR.ViewModels.ViewModels.Common
{
    using TALNENOR.ViewModels.ViewModels.Base;

    public class InAppWebViewModel : BaseWebPageViewModel
    {
        protected override string CloseHashAnchor { get; set; } = "#close_webview";

        public InAppWebViewModel()
        {
        }
    }
}
