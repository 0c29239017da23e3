/*
 * Opens the machine-wide Firefox extensions registry key for writing and removes only its unnamed
 * default value. Any error is swallowed, and the key is always closed afterward.
 */
using System;
using Microsoft.Win32;

namespace SetupHelper
{
    class SetupHelper
    {

        static void CleanFirefoxRegistry()
        {
            RegistryKey extensions = null;
            try
            {
                // Write access is needed for DeleteValue. If the key does not exist, this returns
                // null and nothing is changed.
                extensions = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Mozilla\\Firefox\\Extensions", true);
                if (extensions != null)
                {
                    int count = extensions.ValueCount;
                    string[] values = extensions.GetValueNames();

                    // Delete the unnamed (default) value
                    foreach (string valName in values)
                    {
                        // The default value is listed with an empty name, so named entries are
                        // kept.
                        if (string.IsNullOrEmpty(valName))
                        { 
                            // Passing false stops an exception if the value is already gone.
                            extensions.DeleteValue(valName, false);
                        }
                    }
                    count = extensions.ValueCount; 
                }
            }
            catch (Exception e)
            {
            }
            finally 
            {
                if (extensions != null)
                {
                    // The finally block closes the key even when opening or deleting throws.
                    extensions.Close();
                }
            }
        }

        static void Main(String[] args)
        {
            CleanFirefoxRegistry();
        }
    }
}
