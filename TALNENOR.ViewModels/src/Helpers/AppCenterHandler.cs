/*
 * Forwards handled exceptions and their optional string properties to App Center Crashes, and
 * splits strings into equal-sized chunks.
 */
using TALNENOR.Interop.Handlers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALNENOR.ViewModels.Helpers
{
    public class AppCenterHandler : IDiagnosticsHandler
    {
        /// <summary>
        /// Only whole chunks are yielded: "abcdefg" with 3 gives "abc" and "def", and the trailing
        /// "g" is dropped.
        /// </summary>
        public static IEnumerable<string> Split(string str, int chunkSize)
        => Enumerable.Range(0, str.Length / chunkSize )
            .Select(i => str.Substring(i * chunkSize, chunkSize));

        public void HandleError(Exception e, Dictionary<string, string> properties = null)
        {
            Crashes.TrackError(e, properties);
        }
    }
}
