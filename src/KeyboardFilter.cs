/*
 * Application-wide message filter that swallows the Enter key-down aimed at a button, so Enter
 * does not click the focused button. The key-up still passes, and so do all other messages.
 */
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public class KeyboardFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100;

            if (m.Msg == WM_KEYDOWN)
                if (m.WParam.ToInt32() == (int)Keys.Enter)
                {
                    var control = Control.FromHandle(m.HWnd);
                    if (control is Button)
                        return true;
                }
            return false;
        }
    }
}
