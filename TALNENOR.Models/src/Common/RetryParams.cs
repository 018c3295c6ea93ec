using System;
using System.Threading.Tasks;

namespace TALNENOR.Models.Common
{
    /// <summary>
    /// How a failed request is retried: how many times, the wait before each retry, and what runs
    /// on each failure before that wait.
    /// </summary>
    public class RetryParams
    {
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets the retry number, from 1.
        /// </summary>
        public Func<int, TimeSpan> DelayProvider { get; set; }

        public Func<Exception, TimeSpan, Task> ExceptionHandler { get; set; }
    }
}
