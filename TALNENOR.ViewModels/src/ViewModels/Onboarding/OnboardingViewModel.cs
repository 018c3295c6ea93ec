/*
 * Runs the first-launch tutorial as a pager of page view models. Initialize builds Pages from the
 * enabled page types, taking each page from a lazily created item, and weakly subscribes to each
 * item's PropertyChanged. When an item sets its Action, OnPagerItemChanged passes it to
 * HandleOnboardingAction. That method may ask for location permission or, on iOS, subscribe to
 * push notifications before moving CurrentPage to the next enabled type. Past the last page, the
 * welcome command records that onboarding was seen, closes this screen and opens the welcome
 * screen.
 */
using System.Collections.Generic;
using TALNENOR.Models.Enum;
using TALNENOR.Content.Translations;
using System.Linq;
using TALNENOR.ViewModels.Helpers;
using System;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using TALNENOR.Interop.Handlers;
using System.Threading.Tasks;
using MvvmCross.Presenters.Hints;
using Acr.UserDialogs;
using System.ComponentModel;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class OnboardingViewModel : BaseViewModel
    {
        MvxAsyncCommand goToWelcomeScreenCommand;
        public MvxAsyncCommand GoToWelcomeScreenCommand => goToWelcomeScreenCommand ?? (goToWelcomeScreenCommand = new MvxAsyncCommand(GoToWelcomeScreenCommandExecute));

        #region properties

        /// <summary>
        /// GetNextPageType compares every enabled type against this value to find the following
        /// page.
        /// </summary>
        private OnboardingPageType currentPage;
        public OnboardingPageType CurrentPage
        {
            get => currentPage;
            set => SetProperty(ref currentPage, value);
        }

        private List<OnboardingItemViewModel> pages;
        public List<OnboardingItemViewModel> Pages
        {
            get => pages;
            set => SetProperty(ref pages, value);
        }

        #endregion

        #region private properties

        /// <summary>
        /// On/off switch for each page type: only entries set to true become pages and count as
        /// candidates for the next page. The dictionary's order is the order in which
        /// GetNextPageType finds those candidates.
        /// </summary>
        private Dictionary<OnboardingPageType, bool> pagesEnabled = new Dictionary<OnboardingPageType, bool>()
            {
                { OnboardingPageType.Service , true },
                { OnboardingPageType.PermissionLocalize, true },
                { OnboardingPageType.PermissionNotification, true },
            };

        /// <summary>
        /// Each page item is created on first access of its Lazy value, so one instance per type is
        /// reused for as long as this view model lives. The third page shows a single button on a
        /// blue-filled background.
        /// </summary>
        private Dictionary<OnboardingPageType, Lazy<OnboardingItemViewModel>> pageViewModels = new Dictionary<OnboardingPageType, Lazy<OnboardingItemViewModel>>()
            {
                { OnboardingPageType.Service , new Lazy<OnboardingItemViewModel>(
                    () =>
                    {
                        return new OnboardingItemViewModel()
                        {
                            Description = Resources.OnboardingTutorial_Label_FirstScreen,
                            Type = OnboardingPageType.Service
                        };
                    })
                },
                { OnboardingPageType.PermissionLocalize, new Lazy<OnboardingItemViewModel>(
                    () =>
                    {
                        return new OnboardingItemViewModel()
                        {
                            Description = Resources.OnboardingTutorial_Label_SecondScreen,
                            Type = OnboardingPageType.PermissionLocalize
                        };
                    })
                },
                { OnboardingPageType.PermissionNotification, new Lazy<OnboardingItemViewModel>(
                    () =>
                    {
                        return new OnboardingItemViewModel()
                        {
                            Description = Resources.OnboardingTutorial_Label_ThirdScreen,
                            Type = OnboardingPageType.PermissionNotification,
                            ShowOneButton = true,
                            PageBlueFilled = true
                        };
                    })
                },
            };

        private List<MvxNotifyPropertyChangedEventSubscription> itemChangedTokens;
        readonly IPushNotificationsHandler pushNotificationsHandler;
        readonly IUserDialogs userDialogs;

        #endregion

        #region protected functions

        public OnboardingViewModel(IUserDialogs userDialogs, IPushNotificationsHandler pushNotificationsHandler)
        {
            this.userDialogs = userDialogs;
            this.pushNotificationsHandler = pushNotificationsHandler;
        }

        public override async Task Initialize()
        {
            // Keeps only the enabled types, in dictionary order, and creates their item view
            // models.
            Pages = pagesEnabled.Where(p => p.Value).Select(p => pageViewModels[p.Key].Value).ToList();

            itemChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
            // Items are subscribed before base initialization runs; the tokens are kept so
            // ViewDestroy can dispose them.
            Pages.ForEachItem(p => itemChangedTokens.Add(p.WeakSubscribe(OnPagerItemChanged)));

            await base.Initialize();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            itemChangedTokens.ForEach(t =>
            {
                t?.Dispose();
                t = null;
            });
            base.ViewDestroy(viewFinishing);
        }
        #endregion

        #region private functions

        /// <summary>
        /// This is async void, so callers cannot await it. Exceptions from the permission or push
        /// steps are caught and logged here, and in that case the page does not advance. Any action
        /// other than Ok, such as Cancel from the Later button, advances straight away without
        /// asking for anything.
        /// </summary>
        public async void HandleOnboardingAction(OnboardingPageAction action)
        {
            if (action == OnboardingPageAction.Ok)
            {
                try
                {
                    if (CurrentPage == OnboardingPageType.PermissionLocalize)
                    {
                        // The location request is passed in as a task that has already started.
                        // AskPermission advances whether the request is granted, refused or
                        // throws.
                        await AskPermission(Permissions.RequestAsync<Permissions.LocationWhenInUse>(), NavigateToNextPage);
                    }
                    else if (CurrentPage == OnboardingPageType.PermissionNotification)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.iOS)
                        {
                            // On iOS the push subscription is awaited before moving on; other
                            // platforms advance without it.
                            await pushNotificationsHandler.Subscribe();
                        }
                        NavigateToNextPage();
                    }
                    else
                    {
                        NavigateToNextPage();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            else
            {
                NavigateToNextPage();
            }
        }

        public void NavigateToNextPage()
        {
            var nextPageType = GetNextPageType();
            // GetNextPageType returns the current page when no later enabled page exists, which
            // marks the end. For example, on the last enabled type the welcome command runs
            // instead of CurrentPage changing.
            if (nextPageType == CurrentPage)
            {
                GoToWelcomeScreenCommand.Execute();
            }
            else
            {
                CurrentPage = nextPageType;
            }
        }

        async Task AskPermission(Task task, Action callback)
        {
            try
            {
                // Any exception from the permission request is logged and swallowed, so the
                // callback still runs.
                await task;
            }
            catch (Exception Ex)
            {
                Console.WriteLine($"[Permission] {Ex}");
            }

            callback();
        }

        async Task GoToWelcomeScreenCommandExecute()
        {
            // Waits one second, then saves the seen flag, and only then closes this screen and
            // opens the welcome screen.
            await Task.Delay(1000);
            await CacheHandler.Save(CacheKeys.HasSeenOnboarding, true);
            await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));

            await NavigationService.Navigate<WelcomeScreenViewModel>();
        }

        void OnPagerItemChanged(object sender, PropertyChangedEventArgs e)
        {
            OnboardingItemViewModel vm = sender as OnboardingItemViewModel;
            // Only Action changes trigger handling; other property changes on an item are ignored.
            if (e.PropertyName.Equals(nameof(vm.Action)))
            {
                HandleOnboardingAction(vm.Action);
            }
        }

        private OnboardingPageType GetNextPageType()
        {

            // Enabled types whose enum value is greater than the current one, in dictionary order;
            // the first of these becomes the next page.
            var pageRotation = pagesEnabled.Where(p => p.Value && p.Key > CurrentPage).Select(p => p.Key);
            if (pageRotation != null && pageRotation.Count() > 0)
            {
                return pageRotation.First();
            }
            return CurrentPage;
        }

        #endregion
    }
}
