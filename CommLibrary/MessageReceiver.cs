/*
 * Imitates window-message delivery inside one process. Each MessageReceiver adds itself, keyed by
 * class name, to a shared static list. SendMessage copies two ints into a block of unmanaged
 * memory and raises WndProc on every receiver of that class name, each on the context the receiver
 * captured. It frees the block after the last handler returns, so handlers must read lParam before
 * they return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommLibrary
{
    public class MessageEventArgs : EventArgs
    {
        public int Message { get; }
        public IntPtr lParam { get; }   // points to a COPYDATASTRUCT while the handlers run

        public MessageEventArgs(int message, IntPtr lParam)
        {
            Message = message;
            this.lParam = lParam;
        }
    }

    /// <summary>
    /// Sequential layout keeps preWph before preWpl, so the block holds the two ints in that order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public int preWph;
        public int preWpl;
    }

    /// <summary>
    /// Window messages inside the process: SendMessage raises WndProc of every receiver of a class
    /// name, on the SynchronizationContext that receiver was made on, and returns when all are done.
    /// </summary>
    public class MessageReceiver
    {
        static readonly List<MessageReceiver> receivers = new List<MessageReceiver>();
        readonly string className;
        /// <summary>
        /// Captured when the receiver is built. It is null when the receiver is built on a thread
        /// without a context, and then handlers run on the sending thread.
        /// </summary>
        readonly SynchronizationContext context = SynchronizationContext.Current;

        public event EventHandler<MessageEventArgs> WndProc;

        public MessageReceiver(string className, string windowName)
        {
            this.className = className;
            // The list is shared across threads, so the lock guards both adding and snapshotting.
            // The private list is never emptied, so every receiver stays registered.
            lock (receivers)
                receivers.Add(this);
        }

        public static void SendMessage(string className, int msg, int wph, int wpl)
        {
            List<MessageReceiver> targets;
            // Handlers run on this snapshot outside the lock, so a receiver made during delivery
            // misses this message.
            lock (receivers)
                targets = receivers.FindAll(r => r.className == className);

            IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            try
            {
                // false is passed because the block is freshly allocated and has no earlier
                // structure to release.
                Marshal.StructureToPtr(new COPYDATASTRUCT { preWph = wph, preWpl = wpl }, lParam, false);
                MessageEventArgs args = new MessageEventArgs(msg, lParam);
                foreach (MessageReceiver r in targets)
                {
                    if (r.context == null)
                        r.WndProc?.Invoke(r, args);
                    else
                        r.context.Send(_ => r.WndProc?.Invoke(r, args), null);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }
    }
}
