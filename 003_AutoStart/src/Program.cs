/*
 * Waits fifteen seconds, then starts TallaTec.exe from a folder beside this program's own with
 * "/auto-start", silently ignoring any failure.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace AutoStart
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                System.Threading.Thread.Sleep(15000);

                // Parent of the assembly's folder, e.g. C:\App\AutoStart\AutoStart.exe gives
                // C:\App.
                string dir = Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;

                string exePath = dir + @"\TallaTec\TallaTec.exe";
                Process.Start(exePath, "/auto-start");
            }
            catch (Exception) { }
        }
    }
}
