using System;
using System.Diagnostics;

namespace Alvario.Common.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// True when a process of this name runs in any session; the name may end in ".exe".
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                processName = processName.Substring(0, processName.Length - 4);
            }

            return Process.GetProcessesByName(processName).Length > 0;
        }
    }
}
