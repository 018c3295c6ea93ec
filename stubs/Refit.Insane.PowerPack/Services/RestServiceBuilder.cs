// Stand-in for Refit.Insane.PowerPack (RestServiceBuilder): builds the rest service. Caching and
// automatic retry only act on calls marked for them, and no call is, so both leave calls as they are.
using System.Reflection;

namespace Refit.Insane.PowerPack.Services
{
    public class RestServiceBuilder
    {
        public RestServiceBuilder WithCaching(bool isEnabled)
        {
            return this;
        }

        public RestServiceBuilder WithAutoRetry(bool isEnabled)
        {
            return this;
        }

        /// <summary>
        /// The assembly is where the real package looks for cache and retry marks; the clients are
        /// found beside each service interface.
        /// </summary>
        public IRestService BuildRestService(Assembly restApiAssembly)
        {
            return new RestService();
        }
    }
}
