/*
 * Starts the maintenance wizard as a single instance: if another process with the same name is
 * running, it shows a message and brings that instance forward instead of opening a window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class Program
{
    [DllImport("user32.dll", EntryPoint="SetForegroundWindow")]
    public static extern int SetForegroundWindow(IntPtr hWnd);

    [STAThread]
    internal static int Main(string[] args)
    {
        Process currentProcess = Process.GetCurrentProcess();
        // Includes the current process, so a count above one means another copy is running.
        Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
        if (processesByName.Length > 1)
        {
            MessageBox.Show(OMRON.ResMng.Resource.GetString("MSG_Multiple_Start"));
            for (int i = 0; i < processesByName.Length; i++)
            {
                if (processesByName[i].Id != currentProcess.Id)
                {
                    // Only the first other instance found is brought forward.
                    SetForegroundWindow(processesByName[i].MainWindowHandle);
                    break;
                }
            }
        }
        else
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new OMRON.MaintWizardForm());
        }
        // Returns 0 in both cases, including when a second start is refused.
        return 0;
    }
}
