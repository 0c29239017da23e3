using System;
using System.Windows;
using System.Windows.Threading;

namespace TallaTec.Support
{
    /// <summary>
    /// Static helpers that run change notifications either inline or queued on the WPF dispatcher
    /// of the current application.
    /// </summary>
    public static class NotifyUtils
    {
        public static void Sync(Action action)
        {
            if (action != null)
                action();
        }

        public static void Sync<T>(Action<T> action, T arg)
        {
            if (action != null)
                action(arg);
        }

        public static void Sync<T1, T2>(Action<T1, T2> action, T1 arg0, T2 arg1)
        {
            if (action != null)
                action(arg0, arg1);
        }

        public static void Async(Action action)
        {
            // With no running Application there is no dispatcher to queue on, so the update is
            // dropped silently instead of throwing.
            if (Application.Current == null || action == null)
                return;
            // BeginInvoke returns at once; the action runs later on the UI thread, after the
            // caller has moved on.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        public static void Async<T>(Action<T> action, T arg)
        {
            if (Application.Current == null || action == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action, arg);
        }

        public static void Async<T1, T2>(Action<T1, T2> action, T1 arg0, T2 arg1)
        {
            if (Application.Current == null || action == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, action, arg0, arg1);
        }
    }
}
