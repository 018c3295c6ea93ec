// Stand-in for Microsoft.AppCenter (Crashes): a handled error reported with TrackError is written
// to the standard error output instead of being sent to the App Center service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Writes the error and its properties; never throws.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            try
            {
                var props = properties == null || properties.Count == 0 ? ""
                    : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
                Console.Error.WriteLine("[crashes] TrackError" + props + ": " + (exception?.ToString() ?? "(no exception)"));
            }
            catch (Exception)
            {
            }
        }
    }
}
