/*
 * Creates a window handle from CreateParams that carry no visible style and forwards every message
 * it receives to a callback. wParam and lParam are narrowed to their low 32 bits.
 */
using System.Windows.Forms;

namespace VideoEncoding
{
    public class InvisibleWindow : NativeWindow
    {
        protected WndProcDelegate callback;

        protected override void WndProc(ref Message m)
        {
            // Default processing runs before the callback sees the message.
            base.WndProc(ref m);
            callback((uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64());
        }

        public InvisibleWindow(WndProcDelegate callback) 
        {
            this.callback = callback;
            CreateParams cp = new CreateParams();
            
            // Fill in the CreateParams details.
            cp.ClassName = "Message";

            // Create the actual window
            this.CreateHandle(cp);
        }
    }
}
