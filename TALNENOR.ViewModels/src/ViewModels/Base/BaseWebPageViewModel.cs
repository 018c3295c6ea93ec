/*
 * Base for screens that show a web page from a (url, title) pair. URL changes from Prepare or from
 * the view through UpdateUrlCommand run OnUrlChanged, which closes the view model when the URL
 * contains the subclass's CloseHashAnchor. The Url setter ignores equal values, while
 * UpdateUrlCommand writes the field directly, raising no property change and running the hook even
 * for an unchanged URL.
 */
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace TALNENOR.ViewModels.ViewModels.Base
{
    public abstract class BaseWebPageViewModel 
        : BaseViewModel
        , IMvxViewModel<(string url, string title)>
    {
        private string url;
        protected virtual string CloseHashAnchor { get; set; }

        private MvxCommand<string> updateUrlCommand;
        public MvxCommand<string> UpdateUrlCommand => updateUrlCommand ?? (updateUrlCommand = new MvxCommand<string>(UpdateUrlCommandExecute));

        private string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public string Url
        {
            get => url;
            set
            {
                //Can be called several times
                if (!string.Equals(url, value))
                {
                    SetProperty(ref url, value);
                    OnUrlChanged();
                }
            }
        }

        public void Prepare((string url, string title) parameter)
        {
            Url = parameter.url;
            Title = parameter.title;
        }

        protected void UpdateUrlCommandExecute(string url)
        {
            this.url = url;
            OnUrlChanged();
        }

        protected virtual async Task OnUrlChanged()
        {
            //When we try to close the webview, it navigates to an anchor
            if (string.IsNullOrEmpty(CloseHashAnchor) == false && Url.Contains(CloseHashAnchor))
            {
                await CloseViewModelCommandExecute();
            }

            Console.WriteLine($"Url changed = {url}");
        }
    }
}
