/*
 * Runs console commands and captures their output, and names the Windows release from the output
 * of the shell's ver command. RunCmd starts a hidden process with redirected streams and returns
 * what it wrote to standard output. getOSVersion feeds it cmd.exe with ver and maps the version
 * number found in the output to a label.
 */
using System.Diagnostics;

namespace VellaLix.Utils.Common
{
    public class OperationSystem
    {
        /// <summary>
        /// Major.minor version numbers as printed by ver. Both 6.2 and 6.3 map to the label Windows
        /// 8.
        /// </summary>
        private const string Windows2000 = "5.0";
        private const string WindowsXP = "5.1";
        private const string Windows2003 = "5.2";
        private const string Windows2008 = "6.0";
        private const string Windows7 = "6.1";
        private const string Windows8 = "6.2";
        private const string Windows81 = "6.3";
        private const string Windows10 = "10.0";

        /// <summary>
        /// Returns the standard output text, or an empty string if starting or reading the process
        /// throws, since the catch discards the exception and rst is set only after ReadToEnd
        /// returns.
        /// </summary>
        public static string RunCmd(string cmd, string parameter = "")
        {
            var rst = "";
            try
            {
                var p = new Process();
                p.StartInfo.FileName = cmd;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                // For cmd.exe the parameter is not passed as an argument but typed into standard
                // input below. Any other program gets it on its command line.
                if ((parameter.Length > 0) && (cmd != "cmd.exe")) {
                    p.StartInfo.Arguments = parameter;
                }
                p.Start();
                if ((cmd == "cmd.exe") && (parameter.Length > 0)) {
                    // Appending &exit makes the shell quit after running the command. Without it
                    // cmd.exe would keep waiting for input, and ReadToEnd would not return because
                    // standard output never closes.
                    p.StandardInput.WriteLine(parameter + " &exit");
                    // Setting AutoFlush to true also flushes the text already written, so the
                    // command reaches the shell.
                    p.StandardInput.AutoFlush = true;
                }
                // All output is read before WaitForExit, so a process that writes more than the
                // pipe buffer holds can still finish.
                rst = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            } catch (System.Exception) {

            }
            return rst;
        }

        /// <summary>
        /// Checks are ordered and match by substring, so the first version string found in the
        /// output wins; unmatched or empty output gives "Windows". Each version is matched with the
        /// space before it, as in "[Version 10.0.19045.2364]", so a build number such as 19045.2364
        /// does not pass for 5.2.
        /// </summary>
        public static string getOSVersion()
        {
            string ver = RunCmd("cmd.exe", "ver");
            // IndexOf must be greater than 0, so a match at the very start of the output does not
            // count.
            if (ver.IndexOf(" " + OperationSystem.Windows2000) > 0) {
                return "Windows 2000";
            } else if (ver.IndexOf(" " + OperationSystem.WindowsXP) > 0) {
                return "Windows XP";
            } else if (ver.IndexOf(" " + OperationSystem.Windows2003) > 0) {
                return "Windows 2003";
            } else if (ver.IndexOf(" " + OperationSystem.Windows2008) > 0) {
                return "Windows 2008";
            } else if (ver.IndexOf(" " + OperationSystem.Windows7) > 0) {
                return "Windows 7";
            } else if (ver.IndexOf(" " + OperationSystem.Windows8) > 0 || ver.IndexOf(" " + OperationSystem.Windows81) > 0) {
                return "Windows 8";
            } else if (ver.IndexOf(" " + OperationSystem.Windows10) > 0) {
                return "Windows 10";
            }
            return "Windows";
        }
    }
}
