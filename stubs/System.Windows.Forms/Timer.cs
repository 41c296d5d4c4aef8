// Stand-in for Windows Forms' Timer (Windows Forms is not part of .NET on Linux): raises Tick every
// Interval milliseconds once started, on a thread-pool thread.
using System;

namespace System.Windows.Forms
{
    public class Timer
    {
        private System.Threading.Timer timer;

        public int Interval { get; set; } = 100;

        public bool Enabled { get { return this.timer != null; } }

        public event EventHandler Tick;

        public void Start()
        {
            if (this.timer == null)
            {
                this.timer = new System.Threading.Timer(_ => this.Tick?.Invoke(this, EventArgs.Empty), null, this.Interval, this.Interval);
            }
        }
    }
}
