using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace RenteTia.Utility
{
    /// <summary>
    /// Writes lines to System.Diagnostics.Debug from a background thread, in the order they were
    /// given, so the caller never waits for the output.
    /// </summary>
    public static class DebugAsyncLogger
    {
        private static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        static DebugAsyncLogger()
        {
            Thread writer = new Thread(() =>
            {
                foreach (string line in lines.GetConsumingEnumerable())
                {
                    Debug.WriteLine(line);
                }
            });
            writer.IsBackground = true;
            writer.Start();
        }

        public static void WriteLine(string line)
        {
            lines.Add(line);
        }
    }
}
