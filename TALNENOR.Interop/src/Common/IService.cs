using System.Net.Http;

namespace TALNENOR.Interop.Common
{
    /// <summary>
    /// Marker of the service interfaces and of the clients built for them; it must hold no other
    /// member, since every method of a service interface is taken as an HTTP call.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// The client every call of the service goes through.
        /// </summary>
        HttpClient Client { get; }
    }
}
