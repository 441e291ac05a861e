/*
 * Modal message boxes with fixed captions and icons, plus an info box that closes itself. ShowInfo
 * with a positive timeout uses the nested class, which starts a one-shot timer and then blocks in
 * MessageBox.Show. When the timer fires on a pool thread, it finds the box by caption and sends it
 * WM_CLOSE. Each method blocks the caller until the box is closed, and the dialog result is
 * returned where there is a choice.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Pridabex.LIMS
{
    public static class MsgHelper
    {
        private class AutoClosingMessageBox
        {
            /// <summary>
            /// Due after timeout milliseconds, with an infinite period, so it fires at most once.
            /// </summary>
            System.Threading.Timer _timeoutTimer;
            string _caption;
            const int WM_CLOSE = 0x0010;

            [DllImport("user32.dll", SetLastError = true)]
            static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

            AutoClosingMessageBox(string text, string caption, MessageBoxIcon icon, int timeout)
            {
                _caption = caption;
                _timeoutTimer = new System.Threading.Timer(OnTimerElapsed,
                    null, timeout, System.Threading.Timeout.Infinite);
                MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
                // closed before the timeout: the timer must not close another window with this caption
                _timeoutTimer.Dispose();
            }

            public static void Show(string text, string caption, MessageBoxIcon icon, int timeout)
            {
                new AutoClosingMessageBox(text, caption, icon, timeout);
            }

            void OnTimerElapsed(object state)
            {
                // FindWindow with a null class matches any top-level window whose title equals the
                // caption.
                IntPtr mbWnd = FindWindow(null, _caption);
                if (mbWnd != IntPtr.Zero)
                    SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                _timeoutTimer.Dispose();
            }
        }

        public static void ShowInfo(string msg, int timeout = 0)
        {
            // A timeout of zero or less shows a box that stays open until the user closes it; 3000
            // closes it after about three seconds.
            if(timeout>0) {
                AutoClosingMessageBox.Show(msg, "提示", MessageBoxIcon.Information, timeout);
            } else {
                MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        public static void ShowError(string msg)
        {
            MessageBox.Show(msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarning(string msg)
        {
            MessageBox.Show(msg, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static DialogResult ShowRetry(string msg)
        {
            return MessageBox.Show(msg, "错误", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
        }

        public static DialogResult ShowConfirm(string msg)
        {
            return MessageBox.Show(msg, "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        public static DialogResult ShowQuestion(string msg)
        {
            return MessageBox.Show(msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
