using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace TallaTec.Tests
{
    // The helper exes run as the installer and the logon task run them: as separate processes.
    public class HelperProgramsTests
    {
        const string ExtensionsKey = "Software\\Mozilla\\Firefox\\Extensions";

        static string Output(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        static void RunMono(string exe, string path = null)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false };
            if (path != null)
                start.EnvironmentVariables["PATH"] = path;
            using (var p = Process.Start(start))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void SetupHelperDeletesOnlyTheDefaultValue()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ExtensionsKey, false);
            RunMono(Output("SetupHelper.exe")); // a missing key is left alone
            Assert.Null(Registry.LocalMachine.OpenSubKey(ExtensionsKey));

            using (var key = Registry.LocalMachine.CreateSubKey(ExtensionsKey))
            {
                key.SetValue("", "C:\\old-extension");
                key.SetValue("named@extension", "C:\\kept");
            }
            RunMono(Output("SetupHelper.exe"));

            using (var key = Registry.LocalMachine.OpenSubKey(ExtensionsKey))
            {
                Assert.Equal(new[] { "named@extension" }, key.GetValueNames());
                Assert.Equal("C:\\kept", key.GetValue("named@extension"));
            }
            Registry.LocalMachine.DeleteSubKeyTree(ExtensionsKey, false);
        }

        [Fact]
        public void AutoStartStartsTheProgramWithTheAutoStartArgument()
        {
            string root = Path.Combine(Path.GetTempPath(), "autostart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "AutoStart"));
            Directory.CreateDirectory(Path.Combine(root, "TallaTec"));
            File.Copy(Output("AutoStart.exe"), Path.Combine(root, "AutoStart", "AutoStart.exe"));
            // A stand-in for the program that writes down the arguments it was started with.
            string program = Path.Combine(root, "TallaTec", "TallaTec.exe");
            string marker = Path.Combine(root, "args.txt");
            File.WriteAllText(program, "#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
            Process.Start("chmod", "+x \"" + program + "\"").WaitForExit();

            RunMono(Path.Combine(root, "AutoStart", "AutoStart.exe"));

            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal("/auto-start", File.ReadAllText(marker).Trim());
            Directory.Delete(root, true);
        }

        [Fact]
        public void OskHelperStartsTheOnScreenKeyboardAndExitsCleanlyWithoutOne()
        {
            string root = Path.Combine(Path.GetTempPath(), "osk-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            RunMono(Output("OskHelper.exe"), "/usr/bin:/bin"); // no osk.exe anywhere

            // A stand-in for osk.exe on the PATH that writes down that it ran.
            string marker = Path.Combine(root, "started.txt");
            File.WriteAllText(Path.Combine(root, "osk.exe"), "#!/bin/sh\ntouch '" + marker + "'\n");
            Process.Start("chmod", "+x \"" + Path.Combine(root, "osk.exe") + "\"").WaitForExit();
            RunMono(Output("OskHelper.exe"), root + ":/usr/bin:/bin");

            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(marker));
            Directory.Delete(root, true);
        }
    }
}
