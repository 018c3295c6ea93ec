// Stand-in for Refit.Insane.PowerPack (Response): the outcome of a service call, a success or a
// list of error messages.
using System.Collections.Generic;

namespace Refit.Insane.PowerPack.Data
{
    public class Response
    {
        public Response()
        {
        }

        public IList<string> ErrorMessages { get; } = new List<string>();

        /// <summary>True exactly when there is no error message.</summary>
        public bool IsSuccess => ErrorMessages.Count == 0;

        /// <summary>The error messages joined by a newline; "" when there is none.</summary>
        public string FormattedErrorMessages => string.Join("\n", ErrorMessages);

        public Response AddErrorMessage(string errorMessage)
        {
            ErrorMessages.Add(errorMessage);
            return this;
        }
    }
}
