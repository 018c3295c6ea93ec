/*
 * Gives the about screen a version label and commands that open fixed web pages in the in-app web
 * view. Each command is created on first read and runs an action field. The five link actions pass
 * a page address and a translated title to GoToUrlCommandExecute, which hands the pair to
 * navigation. The version label is built from the app's version and build strings each time it is
 * read.
 */
using TALNENOR.ViewModels.ViewModels.Base;
using Translations = TALNENOR.Content.Translations;
using MvvmCross.Commands;
using Xamarin.Essentials;
using TALNENOR.ViewModels.ViewModels.Common;
using System;

namespace TALNENOR.ViewModels.ViewModels.Account
{
    public class AboutViewModel
        : BaseViewModel
    {
        private MvxCommand goToFaqCommand;
        /// <summary>
        /// The ?? assignment builds the command once and caches it, so every binding that reads the
        /// property gets the same instance.
        /// </summary>
        public MvxCommand GoToFaqCommand => goToFaqCommand ?? (goToFaqCommand = new MvxCommand(() => FAQaction(this)));

        private MvxCommand goToCgvCommand;
        public MvxCommand GoToCgvCommand => goToCgvCommand ?? (goToCgvCommand = new MvxCommand(() => CGVaction(this)));

        private MvxCommand goToLegalsCommand;
        public MvxCommand GoToLegalsCommand => goToLegalsCommand ?? (goToLegalsCommand = new MvxCommand(() => LegalsAction(this)));

        private MvxCommand goToPrivacyPolicyCommand;
        public MvxCommand GoToPrivacyPolicyCommand => goToPrivacyPolicyCommand ?? (goToPrivacyPolicyCommand = new MvxCommand(() => PrivacyPolityAction(this)));

        private MvxCommand goToContactCommand;
        public MvxCommand GoToContactCommand => goToContactCommand ?? (goToContactCommand = new MvxCommand(() => ContactAction(this)));

        private MvxCommand goToCreditCommand;
        public MvxCommand GoToCreditCommand => goToCreditCommand ?? (goToCreditCommand = new MvxCommand(() => CreditsAction(this)));

        /// <summary>
        /// For a version string 1.2 and a build string 45 this gives the translated prefix followed
        /// by 1.2.45; it is a computed getter and raises no change notification.
        /// </summary>
        public string BuildVersion => Translations.Resources.Account_About_Version + AppInfo.VersionString + "." + AppInfo.BuildString;

        /// <summary>
        /// A field initializer cannot use this, so each action takes the view model as its argument
        /// and calls its private GoToUrlCommandExecute with an (url, title) tuple.
        /// </summary>
        private readonly Action<AboutViewModel> FAQaction = (AboutViewModel b) =>
                                b.GoToUrlCommandExecute(("https://app.company.example/faq",
                                                         Translations.Resources.Account_About_FAQ));

        private readonly Action<AboutViewModel> CGVaction = (AboutViewModel c) =>
                                                    c.GoToUrlCommandExecute(("https://app.company.example/faq/term-and-condition",
                                         Translations.Resources.Account_About_TOS));

        private readonly Action<AboutViewModel> LegalsAction = (AboutViewModel e) =>
                                                     e.GoToUrlCommandExecute(("https://app.company.example/faq/mentions-legales",
                                            Translations.Resources.Account_About_Legals));


        private readonly Action<AboutViewModel> PrivacyPolityAction = (AboutViewModel f) =>
                                                         f.GoToUrlCommandExecute(("https://app.company.example/faq/confidentiality",
                                                Translations.Resources.Account_About_Privacy_Policy));
        
        private readonly Action<AboutViewModel> ContactAction = (AboutViewModel i) =>
                                                       i.GoToUrlCommandExecute(("https://www.company.example/contact/",
                                              Translations.Resources.Account_About_Contact));

        private readonly Action<AboutViewModel> CreditsAction = (AboutViewModel p) =>
        {

        } ;


        /// <summary>
        /// The tuple type passed here must match the navigation parameter type that
        /// InAppWebViewModel expects.
        /// </summary>
        private void GoToUrlCommandExecute((string url, string title) param)
        {
            NavigationService.Navigate<InAppWebViewModel, (string url, string title)>(param);
        }
    }
}
