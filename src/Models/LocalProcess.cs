using System.Diagnostics;

namespace dranetix.Models
{
    /// <summary>
    /// Runs a local program with arguments and waits for it to end, keeping what it wrote.
    /// </summary>
    public class LocalProcess
    {
        private string fileName;
        private string arguments;

        public string Output { get; private set; } = "";
        public string Error { get; private set; } = "";

        public LocalProcess(string fileName, string arguments)
        {
            this.fileName = fileName;
            this.arguments = arguments;
        }

        /// <summary>
        /// Runs the program and waits for it; true when it exits with code 0.
        /// </summary>
        public bool Perform()
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            })!;
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            Output = output.Result;
            Error = error.Result;
            return process.ExitCode == 0;
        }
    }
}
