/*
 * Runs the built Service.dll as a separate dotnet process in a fresh temporary working directory
 * that contains no license.xml. The test expects the process to exit on its own within 60 s, to
 * log a LicenseService exception, never to log that SendService is running, and to leave the
 * queued PDF in place. Settings are passed as command-line overrides of the Service section.
 */
using System.Diagnostics;
using Xunit;

namespace Service.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task ServiceWithoutLicenseStopsAndSendsNothing()
        {
            // BaseDirectory ends in the target framework folder, so its parent names the build
            // configuration, e.g. ".../bin/Debug/net10.0/" gives "Debug".
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // Five ".." steps climb from net10.0 through Debug, bin, Service.Tests and tests to
            // the repository root, then go down into the service's own output folder for the same
            // configuration.
            string serviceDll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "src", "bin", configuration, "net10.0", "Service.dll"));
            string workDir = Directory.CreateTempSubdirectory().FullName;
            string batch = Directory.CreateDirectory(Path.Combine(workDir, "upload", "PC01", "jkowalski", "batch1")).FullName;
            string pdf = Path.Combine(batch, "BC0001.pdf");
            File.WriteAllText(pdf, "scan");

            var startInfo = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workDir,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList quotes each argument as needed, so paths with spaces reach the service
            // intact.
            foreach (string arg in new[] { serviceDll, "--Service:ApiUrl=http://127.0.0.1:5080/", "--Service:UploadPath=" + Path.Combine(workDir, "upload"),
                "--Service:Extensions:0=pdf", "--Service:Users:0:Computer=PC01", "--Service:Users:0:Login=jkowalski" })
            {
                startInfo.ArgumentList.Add(arg);
            }

            using Process process = Process.Start(startInfo);
            // Both streams are drained at the same time before waiting, so a full pipe buffer
            // cannot block the child process.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            Task<string> error = process.StandardError.ReadToEndAsync();
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            bool exited = true;
            try
            {
                await process.WaitForExitAsync(timeout.Token);
            }
            catch (OperationCanceledException)
            {
                exited = false;
                // Kills the whole process tree, so a hung service does not outlive the test.
                process.Kill(true);
            }

            // Standard output and standard error are joined, so the expected text may come from
            // either stream.
            string log = await output + await error;
            Assert.True(exited, "the service did not stop by itself");
            Assert.Contains("LicenseService exception", log);
            Assert.DoesNotContain("SendService is running", log);
            // The PDF is still there, which shows nothing was uploaded and deleted.
            Assert.True(File.Exists(pdf));
        }
    }
}
