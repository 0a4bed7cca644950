using System;
using System.Runtime.InteropServices;

namespace ASCIIExportSchedulerLib
{
    public static class Utils
    {
        /// <summary>
        /// Releases a COM object's reference; leaves a managed object or null alone.
        /// </summary>
        public static void ReleaseComRef(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }

    /// <summary>
    /// A task that cannot be registered in Windows Task Scheduler as it is set.
    /// </summary>
    public class TaskAddException : Exception
    {
        public TaskAddException(string message)
            : base(message)
        {
        }
    }
}
