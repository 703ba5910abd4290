using System;
using System.Windows.Forms;

namespace Brivoto.App.Setup.Infra
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs action on the control's UI thread, through Invoke when called from another thread.
        /// </summary>
        public static void Call(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }
    }
}
