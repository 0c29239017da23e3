/*
 * Exposes the two buttons of a status item as two click notifications that other code joins
 * through Add and Remove methods rather than C# events. Each button's Click handler forwards the
 * button and its routed event arguments to whatever handlers are combined in the matching delegate
 * field.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace App.Ui
{
    public partial class StatusItemControl : UserControl
    {
        public StatusItemControl()
        {
            Log.aty();
            InitializeComponent();
        }

        /// <summary>
        /// Combines without a lock: if another thread replaced the field between the read and
        /// CompareExchange, the returned value differs from previous, and the loop retries with the
        /// newer delegate.
        /// </summary>
        public void AddPrimaryClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;
            current = primaryClicked;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref primaryClicked, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Removing a handler that was never added leaves the field unchanged; removing the last
        /// handler sets the field to null.
        /// </summary>
        public void RemovePrimaryClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;
            current = primaryClicked;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref primaryClicked, remaining, previous);
            } while (current != previous);
        }

        public void AddSecondaryClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;
            current = secondaryClicked;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref secondaryClicked, combined, previous);
            } while (current != previous);
        }

        public void RemoveSecondaryClickedHandler(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;
            current = secondaryClicked;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref secondaryClicked, remaining, previous);
            } while (current != previous);
        }

        /// <summary>
        /// The null-conditional call reads the field once, so nothing runs when no handler is
        /// attached.
        /// </summary>
        private void OnPrimaryClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            primaryClicked?.Invoke(sender, e);
        }

        private void OnSecondaryClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            secondaryClicked?.Invoke(sender, e);
        }

        private EventHandler primaryClicked;
        private EventHandler secondaryClicked;

    }
}
