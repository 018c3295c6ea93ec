using System;
using System.Diagnostics;

namespace TALNENOR.Models.Diagnostics
{
    /// <summary>
    /// Writes how long a block took, from creation to disposal, with its label.
    /// </summary>
    public class DebugProcessTimer : IDisposable
    {
        private readonly string label;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public DebugProcessTimer(string label)
        {
            this.label = label;
        }

        public void Dispose()
        {
            stopwatch.Stop();
            Console.WriteLine($"{label} : {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
