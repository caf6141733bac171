/*
 * Declares user32's SetForegroundWindow for bringing a window to the front, and starts a file by
 * name through Process, disposing the Process object right after launch while the started program
 * keeps running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZW.NET
{
    public static class ProcessTools
    {

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void StartProcess(string fileName)
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = fileName;
                p.Start();
            }
            finally
            {
                p.Dispose();
            }
        }
    }


}
