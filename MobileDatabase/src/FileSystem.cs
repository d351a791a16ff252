using System;
using System.Threading;
using sollevik;

namespace MobileDatabase
{
    public static class FileSystem
    {
        /// <summary>
        /// Calls fn up to five times in total, sleeping 100 ms between failed tries, then rethrows
        /// the fifth exception.
        /// </summary>
        public static void Exec(Action fn)
        {
            // Just try a few times if we get any exceptions while calling the method.
            int numRetries = 0;
            while (true)
            {
                numRetries++;
                try
                {
                    fn();
                    break;
                }
                catch (Exception)
                {
                    if (numRetries >= 5)
                        throw;

                    Thread.Sleep(100);
                }
            }
        }
    }
}
