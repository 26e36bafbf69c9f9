/*
 * Wraps a Win32 waitable timer kernel object as a .NET WaitHandle so it can be waited on like any
 * other handle. The constructor creates the native timer and gives its handle to a SafeWaitHandle
 * that owns and closes it. Change arms or re-arms the timer, and the TimeSpan overload converts to
 * whole milliseconds before calling the numeric overload.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
 
namespace dorraNo.Utils
{
    internal class WaitableTimer : WaitHandle
    {
        protected delegate void TimerAPCProcDelegate(IntPtr lpArgToCompletionRoutine, int dwTimerLowValue,
            int dwTimerHighValue);
        [DllImport("kernel32.dll")]
        protected static extern IntPtr CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

        [DllImport("kernel32.dll")]
        protected static extern bool SetWaitableTimer(IntPtr hTimer,
            [In] ref long pDueTime, int lPeriod, TimerAPCProcDelegate pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine,
            bool fResume);

        [DllImport("kernel32.dll")]
        protected static extern bool CancelWaitableTimer(IntPtr hTimer);

        public WaitableTimer(EventResetMode mode)
        {
            this.SafeWaitHandle = new SafeWaitHandle(CreateWaitableTimer(IntPtr.Zero, mode == EventResetMode.ManualReset,
                null), true);
        }

        public void Change(uint dueTime, int period)
        {
            if (dueTime < 0)
            {
                throw new ArgumentOutOfRangeException("dueTime", dueTime, "dueTime must be a non negative value.");
            }
            // A period of -1, as Timeout.Infinite gives, becomes 0, so the timer signals once and
            // does not repeat.
            if (period == -1)
            {
                period = 0;
            }
            if (period < 0)
            {
                throw new ArgumentOutOfRangeException("period", period, "period must be a positive value.");
            }
            // A negative due time is relative to now, in 100 ns units, so 250 ms becomes
            // -2,500,000.
            long llDueTime = -(((long)dueTime) * 10000);
            SetWaitableTimer(this.SafeWaitHandle.DangerousGetHandle(), ref llDueTime, period, null, IntPtr.Zero, false);
        }

        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            this.Change((uint)dueTime.TotalMilliseconds,(int) period.TotalMilliseconds);
        }
    }
}
