using System;
using System.Windows.Forms;

namespace TallaNix.UI.Services
{
    /// <summary>
    /// Runs an action once after a short delay; every order within the delay restarts it, so a
    /// burst of orders gives a single run. The timer ticks on the thread that created the manager.
    /// </summary>
    public class LaggedExecutionManager : IDisposable
    {
        public const int DelayInMs = 100;

        private readonly Action _action;
        private readonly Timer _timer;

        public LaggedExecutionManager(Action action)
        {
            _action = action;
            _timer = new Timer { Interval = DelayInMs };
            _timer.Tick += timer_Tick;
        }

        public void OrderExecution()
        {
            _timer.Stop();
            _timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            _action();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
