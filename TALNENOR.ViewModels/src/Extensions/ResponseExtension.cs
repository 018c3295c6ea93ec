/*
 * Detects network failures in a Response by matching two fixed error texts, and shows a no-network
 * toast when one is found.
 */
using System;
using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.Helpers;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.ViewModels.Extensions
{
    public static class ResponseExtension
    {
        const string ErrorNameResolutionFailure = "Error: NameResolutionFailure";
        const string ErrorConnectFailure = "Error: ConnectFailure (Network is unreachable)";


        public static bool HandleGenericErrors(this Response response)
        {
            if (response.FormattedErrorMessages.Contains(ErrorNameResolutionFailure) ||
                response.FormattedErrorMessages.Contains(ErrorConnectFailure))
            {
                DialogHelper.ShowErrorToast(Resources.NoNetworkError);

                // True tells callers the error has already been reported to the user. False leaves
                // the handling to them.
                return true;
            }

            return false;
        }
    }
}
