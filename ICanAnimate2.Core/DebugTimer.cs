/*
 * Times a named span from construction, since the stopwatch starts in the constructor; Trace
 * writes the name and elapsed milliseconds to the trace listeners, and after Stop the value no
 * longer grows.
 */
using System.Diagnostics;

namespace ICanAnimate2
{
    public class DebugTimer
    {
        public DebugTimer(string name)
        {
            this.name = name;
            sw.Start();
        }

        private string name;
        private Stopwatch sw = new Stopwatch();

        public void Stop()
        {
            sw.Stop();
        }
        
        public void Trace()
        {
            System.Diagnostics.Trace.WriteLine(name + " " + sw.Elapsed.TotalMilliseconds);
        }
    }
}
