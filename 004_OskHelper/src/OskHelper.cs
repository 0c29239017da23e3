/*
 * Starts osk.exe as a separate process, then exits without waiting.
 */
using System;

namespace OskHelper
{
    class OskHelper
    {
        static void Main()
        {
            try
            {
                // Launch failures are caught and ignored, so nothing is reported.
                System.Diagnostics.Process.Start("osk.exe");
            }
            catch (Exception) { }
        }
    }
}
