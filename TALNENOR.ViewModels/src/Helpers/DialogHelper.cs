using System;
using System.Drawing;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using MvvmCross;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// Helper class to show dialogs
    /// </summary>
    public static class DialogHelper
    {
        /// <summary>
        /// Fixed colour used only for the success toast.
        /// </summary>
        private static Color Green = Color.FromArgb(120, 190, 32);

        /// <summary>
        /// Displays an error toast
        /// </summary>
        /// <param name="message">Error message</param>
        public static void ShowErrorToast(string message)
        {
            // Nothing is shown when no dialog service is registered.
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs iUserDialogs))
            {
                var toastConfig = new ToastConfig(message);
                toastConfig.BackgroundColor = Color.Red;
                toastConfig.MessageTextColor = Color.White;
                // Failures while showing the toast are swallowed, so an error report can never
                // raise a second error.
                try
                {
                    iUserDialogs.Toast(toastConfig);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Displays an ok toast
        /// </summary>
        /// <param name="message">Ok message</param>
        public static void ShowOkToast(string message)
        {
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs iUserDialogs))
            {
                var toastConfig = new ToastConfig(message);
                toastConfig.BackgroundColor = Green;
                toastConfig.MessageTextColor = Color.White;

                // Unlike the error toast, an exception from Toast reaches the caller.
                iUserDialogs.Toast(toastConfig);
            }
        }

        /// <summary>
        /// Request the dialog service to display an action sheet which include
        /// the two medias to retrieve a picture : From storage or from the camera.
        /// </summary>
        /// <returns>A task containing the result of the system confirmation</returns>
        public static Task<string> ShowPhotoPickerActionSheet()
        {
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs iUserDialogs))
            {
                // The cancel button and the two source choices come from translated resources; the
                // returned text is the label the user tapped.
                return iUserDialogs.ActionSheetAsync(
                    Resources.ReportIssue_ActionSheet_Title,
                    Resources.ReportIssue_ActionSheet_Abort,
                    null,
                    null,
                    Resources.ReportIssue_ActionSheet_File,
                    Resources.ReportIssue_ActionSheet_Camera);
            }

            // Callers get a null task, not a completed one, when no dialog service is registered,
            // and awaiting it throws.
            return null;
        }

        /// <summary>
        /// Displays a toast with the given message
        /// </summary>
        /// <param name="message">The message to display</param>
        /// <returns>Task</returns>
        public static async Task ShowToast(string message)
        {
            // Ensure the UI is Ready to handle this message
            await Task.Delay(100);

            // This toast uses the default colours and the static UserDialogs instance, not the IoC
            // container.
            var toastConfig = new ToastConfig(message);
            UserDialogs.Instance.Toast(toastConfig);
        }
    }
}
