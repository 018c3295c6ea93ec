// Stand-in for Refit.Insane.PowerPack (Response<TResult>): the outcome of a service call with the
// value it returned.
namespace Refit.Insane.PowerPack.Data
{
    public class Response<TResult> : Response
    {
        public Response()
        {
        }

        public Response(TResult results)
        {
            Results = results;
        }

        public TResult Results { get; }
    }
}
