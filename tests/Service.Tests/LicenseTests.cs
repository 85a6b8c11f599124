/*
 * Checks two things. The first runs LicenseService against a license whose ComputerID option it
 * must reject, and expects the rejection to be logged and the application to stop. The second
 * reads the same XML through LicenseReader and checks lookups by exact name, null for unknown
 * names, and a throw for a missing file. Because the first test changes the process working
 * directory, parallel test runs are turned off for the whole assembly.
 */
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging.Testing;
using Microsoft.Extensions.Options;
using Service.Ezdrp;
using Service.License;
using Service.Services;
using Xunit;

// LicenseService reads license.xml from the working directory, which its test changes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Service.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// One device, two modules with a future and a past date, and two options; both tests read
        /// this same XML.
        /// </summary>
        private const string LicenseXml = """
            <License>
              <Device Name="scanner" />
              <Module Name="canon_ezdpuw" DateTime="2099-12-31T00:00:00" />
              <Module Name="other" DateTime="2020-01-01T00:00:00" />
              <Option Name="ComputerID" Value="0123456789ABCDEF0123456789ABCDEF" />
              <Option Name="Count" Value="5" />
            </License>
            """;

        [Fact]
        public async Task LicenseServiceRefusesLicenseAndStopsApplication()
        {
            string workDir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(workDir, "license.xml"), LicenseXml);
            string previousDir = Directory.GetCurrentDirectory();
            var logger = new FakeLogger<LicenseService>();
            // A real ApplicationLifetime is used so that a StopApplication call shows up in its
            // ApplicationStopping token.
            var lifetime = new ApplicationLifetime(NullLogger<ApplicationLifetime>.Instance);
            var service = new LicenseService(logger, lifetime, Options.Create(new ServiceOptions()));

            try
            {
                // The service reads license.xml relative to the working directory, so the
                // directory must be switched before StartAsync and restored in finally, even if
                // the service throws.
                Directory.SetCurrentDirectory(workDir);
                await service.StartAsync(CancellationToken.None);
                // Waits for the background work to finish rather than only for its start.
                await service.ExecuteTask;
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDir);
            }

            // The logged message must match exactly, prefix included.
            Assert.Contains(logger.Collector.GetSnapshot(), record => record.Message == "LicenseService exception: Invalid cid value");
            Assert.True(lifetime.ApplicationStopping.IsCancellationRequested);
        }

        [Fact]
        public void LicenseReaderFindsItemsByExactName()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "license.xml");
            File.WriteAllText(path, LicenseXml);

            LicenseObject license = new LicenseReader(path).GetLicense();

            // DateTime equality compares ticks only, so a parsed value without an offset still
            // equals this constructed date.
            Assert.Equal(new DateTime(2099, 12, 31), license.GetModule("canon_ezdpuw").DateTime);
            // A module whose date has passed is still returned by lookup.
            Assert.Equal(new DateTime(2020, 1, 1), license.GetModule("other").DateTime);
            Assert.Equal("5", license.GetOption("Count").Value);
            Assert.Equal("0123456789ABCDEF0123456789ABCDEF", license.GetOption("ComputerID").Value);
            // Lookup is case-sensitive: an upper-case name finds nothing.
            Assert.Null(license.GetModule("CANON_EZDPUW"));
            Assert.Null(license.GetOption("Users"));
            // ThrowsAny also accepts derived types, such as the FileNotFoundException from loading
            // a missing file.
            Assert.ThrowsAny<Exception>(() => new LicenseReader(path + ".missing").GetLicense());
        }
    }
}
