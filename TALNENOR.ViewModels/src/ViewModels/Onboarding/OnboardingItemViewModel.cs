/*
 * Holds one onboarding page's text, type and layout flags, and reports the user's choice by
 * setting Action to Ok or Cancel through its two commands. The parent onboarding view model
 * listens for that property change and acts on it.
 */
using System;
using System.Drawing;
using TALNENOR.Models.Enum;
using MvvmCross.Commands;
using TALNENOR.ViewModels.ViewModels.Base;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class OnboardingItemViewModel : BaseViewModel
    {
        private OnboardingPageAction action;
        public string Description { get; set; }
        public OnboardingPageType Type { get; set; }

        public bool PageBlueFilled { get; set; } = false;
        public bool ShowOneButton { get; set; } = false;

        MvxCommand laterCommand;
        public MvxCommand LaterCommand => laterCommand ?? (laterCommand = new MvxCommand(LaterCommandExecute));

        MvxCommand okCommand;
        public MvxCommand OkCommand => okCommand ?? (okCommand = new MvxCommand(OkCommandExecute));

        private void OkCommandExecute()
        {
            Action = OnboardingPageAction.Ok;
        }

        private void LaterCommandExecute()
        {
            Action = OnboardingPageAction.Cancel;
        }

        private const string GunMetalBlackHex = "#4d5859";
        /// <summary>
        /// White on blue-filled pages; otherwise the fixed dark hex color defined above.
        /// </summary>
        public Color DescriptionColor
        {
            get
            {
                if (PageBlueFilled == true)
                {
                    return Color.White;
                }
                else
                {
                    return ColorConverters.FromHex(GunMetalBlackHex);
                }
            }
        }

        public OnboardingPageAction Action
        {
            get => action;
            // SetProperty raises PropertyChanged for Action, which is the change the parent view
            // model reacts to.
            set => SetProperty(ref action, value);
        }
    }
}
