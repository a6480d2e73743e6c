/*
 * Rethrows a caller's exception on a thread-pool thread, wrapped with its message, so it surfaces
 * as an unhandled exception away from the calling code.
 */
using System;
using System.Threading;

namespace VALMEBEX
{
    public class AsyncException
    {
        public static void AsyncThrow(System.Exception ex)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(
                delegate
                {
                    throw new System.Exception("User-supplied callback exception was unhandled: " + ex.Message, ex);
                });
        }
    }
}
