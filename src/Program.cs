using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AirPlayLauncher
{
    internal static class Program
    {
        // P/Invoke declarations for console attachment and DPI awareness
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);
        private const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        private static int Main(string[] args)
        {
            // Enable DPI awareness for sharp UI on high-res displays
            try { SetProcessDPIAware(); } catch { /* older Windows — non-fatal */ }
            // 1. Locate host script  
            string launcherDir = AppDomain.CurrentDomain.BaseDirectory;
            string script      = Path.Combine(launcherDir, "airplay-ui.ps1");

            if (!File.Exists(script))
            {
                MessageBox.Show(
                    "Could not find airplay-ui.ps1 in:\n" + launcherDir,
                    "AirBridge",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                // Exit code 1 marks any launch failure in both modes.
                return 1;
            }

            // 2. Self-test mode — runs the script in a visible console
            bool selfTest = false;
            string hostArgs = string.Empty;
            if (args != null && args.Length > 0)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (string.Equals(args[i], "-SelfTest", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(args[i], "--SelfTest", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(args[i], "/SelfTest", StringComparison.OrdinalIgnoreCase))
                    {
                        selfTest = true;
                    }
                }
                // Every argument is forwarded, including the self-test switch, each as one PowerShell
                // argument; the leading space separates them from the script call.
                hostArgs = " " + string.Join(" ", Array.ConvertAll(args, ToPowerShellArgument));
            }

            if (selfTest)
            {
                // Attaches to the parent console when one exists so output lands where the
                // launcher was run; the result is ignored, so starting without a console still
                // proceeds.
                AttachConsole(ATTACH_PARENT_PROCESS);
                var psi = new ProcessStartInfo
                {
                    // Run directly via powershell.exe for a visible console window
                    FileName  = "powershell.exe",
                    Arguments =
                        "-NoProfile -ExecutionPolicy Bypass -Command \"& " +
                        ToPowerShellArgument(script) +
                        hostArgs + "; exit $LASTEXITCODE\"",
                    UseShellExecute  = false,
                    CreateNoWindow   = false,
                };
                try
                {
                    using (var p = Process.Start(psi))
                    {
                        // The self-test returns the script's own exit code to the caller; a null
                        // process falls through to 0.
                        if (p != null) { p.WaitForExit(); return p.ExitCode; }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to execute airplay-ui.ps1: " + ex.Message);
                    return 1;
                }
                return 0;
            }

            // 3. Normal windowed mode
            // The real script path is passed through an environment variable.
            string cmd =
                "$ErrorActionPreference='Continue'; " +
                "try { " +
                "  Add-Type -AssemblyName PresentationFramework; " +
                "  & $env:PCAIRPLAY_UI" + hostArgs + "; " +
                "  if ($LASTEXITCODE) { throw ('airplay-ui.ps1 exited with code ' + $LASTEXITCODE + '.') } " +
                "} catch { " +
                "  $m = 'AirBridge failed to start.' + [Environment]::NewLine + [Environment]::NewLine + $_.Exception.Message; " +
                "  try { Set-Content -LiteralPath ($env:TEMP + '\\airbridge-crash.log') -Value ($m + [Environment]::NewLine + $_.ScriptStackTrace) } catch { }; " +
                "  try { [void][System.Windows.MessageBox]::Show($m, 'AirBridge', 'OK', 'Error') } catch { }; " +
                "  exit 1 " +
                "}";

            var psi2 = new ProcessStartInfo
            {
                FileName               = "powershell.exe",
                Arguments              = "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -Command \"" + cmd + "\"",
                UseShellExecute        = false,
                CreateNoWindow         = true,
                WindowStyle            = ProcessWindowStyle.Hidden,
                WorkingDirectory       = launcherDir,
            };
            // The script path reaches the hidden host through this variable rather than the
            // command text, so quotes or spaces in the install folder cannot break the -Command
            // string.
            psi2.EnvironmentVariables["PCAIRPLAY_UI"] = script;

            try
            {
                // The hidden host is not awaited, so 0 only means PowerShell started; script
                // failures are reported by the catch block inside cmd.
                Process.Start(psi2);
                return 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Failed to launch PowerShell host:\n\n" + ex.Message,
                    "AirBridge",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                return 1;
            }
        }

        // Turns one argument into PowerShell command text: a parameter name such as -SelfTest stays
        // bare so the script binds it, the rest becomes a single-quoted literal (PowerShell's single
        // quotes doubled) whose double quotes are escaped for the command line.
        private static string ToPowerShellArgument(string arg)
        {
            string name = Regex.Match(arg, @"^-\w+(:|\z)").Value;
            if (name.Length > 0 && name.Length == arg.Length) return name;
            string literal = Regex.Replace(arg.Substring(name.Length), "['\u2018\u2019\u201A\u201B]", "$0$0");
            return name + "'" + Regex.Replace(literal, "(\\\\*)\"", "$1$1\\\"") + "'";
        }
    }
}
