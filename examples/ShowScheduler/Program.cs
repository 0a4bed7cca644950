using System;
using ASCIIExportSchedulerDialogs;

namespace ShowScheduler
{
    /// <summary>
    /// Does the host's part: creates the COM class of the dialogs and shows the task list, with no parent window.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            new DialogActivator().Show(0);
        }
    }
}
