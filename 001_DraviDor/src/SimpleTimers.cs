using System;
using System.Threading;
using System.Windows.Threading;

namespace DraviDor
{
    public static class SimpleTimers
    {
        /// <summary>
        /// Runs the action on the calling (UI) thread's dispatcher every interval until the
        /// lifetime is cancelled; with fireInitial it also runs once straight away.
        /// </summary>
        public static void Every(CancellationToken lifetime, TimeSpan interval, bool fireInitial, Action action)
        {
            if (lifetime.IsCancellationRequested)
                return;
            var timer = new DispatcherTimer { Interval = interval };
            timer.Tick += (s, e) => action();
            lifetime.Register(() => timer.Dispatcher.BeginInvoke(new Action(timer.Stop)));
            if (fireInitial)
                action();
            timer.Start();
        }
    }
}
