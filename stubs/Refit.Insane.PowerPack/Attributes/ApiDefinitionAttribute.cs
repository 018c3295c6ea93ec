// Stand-in for Refit.Insane.PowerPack (ApiDefinitionAttribute): names the base address of a service
// interface and the HTTP handler type its client is built with.
using System;

namespace Refit.Insane.PowerPack.Attributes
{
    [AttributeUsage(AttributeTargets.Interface)]
    public class ApiDefinitionAttribute : Attribute
    {
        public ApiDefinitionAttribute(string baseUri, Type httpClientHandlerType)
        {
            BaseUri = baseUri;
            HttpClientHandlerType = httpClientHandlerType;
        }

        public string BaseUri { get; }

        /// <summary>An HttpMessageHandler (usually a DelegatingHandler) with a parameterless constructor.</summary>
        public Type HttpClientHandlerType { get; }
    }
}
