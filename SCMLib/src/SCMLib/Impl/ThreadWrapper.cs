/*
 * Base class that runs a subclass's ThreadImpl on a dedicated thread it owns. Subclasses may set
 * priority, the background flag and apartment state before Start. Start creates a fresh Thread
 * each time and clears the stop flag. Stop only raises a flag that ThreadImpl must poll through
 * IsStopRequested. Join waits for the thread, and Abort ends it forcibly.
 */
using System;
using System.Threading;

namespace SCMLib.Impl
{
    public abstract class ThreadWrapper
    {

        protected abstract void ThreadImpl();
        protected ThreadPriority priority = ThreadPriority.Normal;
        protected bool IsBackground = true;
        protected ApartmentState apState = ApartmentState.Unknown;

        private Thread myThread;
        public bool IsAlive
        {
            get
            {
                if (myThread != null)
                    return myThread.IsAlive;
                return false;
            }
        }

		public bool IsUnstarted
        {
            get
            {
                // Stays true until Start has created a thread; after that it tracks that thread's
                // state.
                if (myThread != null)
                   return myThread.ThreadState == ThreadState.Unstarted;
                return true;
            }
        }

		public bool IsStopped
        {
            get
            {
                // ThreadState is a flag set, so Stopped and Aborted are tested by bit; this is
                // false before any Start.
                if (myThread != null)
                    return (myThread.ThreadState & ThreadState.Stopped) != 0
						||
						(myThread.ThreadState & ThreadState.Aborted) != 0;
                return false;
            }
        }
		private object syncRoot = new object();
        public void Start()
        {
            lock(syncRoot)
            {
                // Only a live thread blocks Start, so the wrapper may be started again after its
                // thread ends.
                if (IsAlive)
                    throw new InvalidOperationException(this.GetType().Name + StringResolver.axq(1787413078));
                myThread = new Thread(new ThreadStart(ThreadImpl));
                myThread.Priority = priority;
                myThread.IsBackground = IsBackground;
                // This must happen before Thread.Start, since apartment state cannot be changed
                // once the thread runs.
                myThread.SetApartmentState(apState);
                stopFlag = false;
                myThread.Start();
            }
        }
        bool stopFlag = false;
        public bool IsStopRequested
        {
            get
            {
                return stopFlag;
            }
        }

        public void Stop()
        {
            lock(syncRoot)
            {
                // Calling Stop twice, or after the thread has ended, throws. Before Start the flag
                // is set, but Start clears it again.
                if (IsStopped || stopFlag)
                    throw new InvalidOperationException(GetType().Name + StringResolver.axq(1787413064));
                stopFlag = true;
            }
        }
        public void Join()
        {
            lock (GetType())
            {
                // Waits without a time limit; with no started thread it returns at once.
                if (myThread != null && myThread.ThreadState != System.Threading.ThreadState.Unstarted)
                    myThread.Join();
            }
        }

        public void Join(int timeOut)
        {
            Thread t;
            lock (syncRoot)
            {
                // Only the reference is taken under the lock, so the wait itself does not block
                // Start, Stop or Abort.
                t = myThread;
            }
            if (t != null && t.ThreadState != System.Threading.ThreadState.Unstarted)
                t.Join(timeOut);
        }

        public void Abort()
        {
            lock (syncRoot)
            {
                if (myThread != null)
                {
                    // Thread.Abort throws on a suspended thread, so a suspended thread is resumed
                    // first.
                    if (myThread.ThreadState != ThreadState.Suspended)
                    {
                        myThread.Abort();
                    }
                    else
                    {
                        myThread.Resume();
                        myThread.Abort();
                    }
                }
                else
                    Tracer.TraceFormatInfo(StringResolver.axq(1787413090), GetType().Name);
            }
        }

    }
}
