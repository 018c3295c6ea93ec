/*
 * Declares a single contract for reporting exceptions with optional string properties.
 */
using System;
using System.Collections.Generic;

namespace TALNENOR.Interop.Handlers
{
    public interface IDiagnosticsHandler
    {
        void HandleError(Exception e, Dictionary<string, string> properties = null);
    }
}
