using System;
using System.Threading.Tasks;
using System.Windows;

namespace TallaTec.Support
{
    public static class AsyncUtils
    {
        /// <summary>
        /// Runs the action later: on the UI thread of the running application, or on a worker
        /// thread when there is none.
        /// </summary>
        public static void Call(Action action)
        {
            var application = Application.Current;
            if (application != null)
            {
                application.Dispatcher.BeginInvoke(action);
            }
            else
            {
                Task.Run(action);
            }
        }
    }
}
