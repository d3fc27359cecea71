/*
 * Runs a delegate on a background thread and waits up to a timeout given in seconds. An exception
 * from the delegate is kept in a field and thrown again on the calling thread, while a thread
 * still running at the deadline is aborted and a TimeoutException is thrown.
 */
using System;
using System.Threading;
using EllaVanService;

namespace SCMLib.Agent
{
    public class HangingMethodWrapper
    {
        public delegate void Executable();
        Executable exec;
        uint timeOut;
        Exception ex;

        /// <param name="exec"></param>
        /// <param name="timeOut">Timeout in seconds</param>
        public HangingMethodWrapper(Executable exec, uint timeOut)
        {
            this.exec = exec;
            this.timeOut = timeOut;
        }

        /// <exception cref="TimeoutException">If function exceed its execution time.</exception>
        public void Execute()
        {
            // Cleared first so that an exception from an earlier Execute call is not thrown again.
            ex = null;
            Thread thr = new Thread(() =>
            {
                try
                {
                    exec();
                }
                catch (Exception tex)
                {
                    ex = tex;
                    Tracer.TraceFormatInfo("In Hanging Wrapper: was exception: {0}", tex);
                }
            });
            thr.IsBackground = true;
            thr.Start();
            // Seconds are turned into milliseconds for Join, so a timeout of 30 waits 30000 ms.
            thr.Join((int)timeOut * 1000);
            if (thr.IsAlive)
            {
                try
                {
                    thr.Abort();
                }
                catch (Exception tex)
                {
                    Tracer.TraceFormatInfo("Exception while trying to abort hanging thread: {0}", tex);
                }
                finally
                {
                    // Thrown from finally, so the timeout is reported whether or not the abort
                    // itself failed.
                    throw new TimeoutException(String.Format("Timeout has been reached: {0}", timeOut));
            }
            }
            if (ex != null)
            {
                throw ex;
            }
        }
    }
}
