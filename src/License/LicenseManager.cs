/*
 * Loads license.xml from the current working directory and checks it. The file must be issued for
 * this computer, still cover the module, and allow at least as many users as are configured.
 * GetInstance creates one shared instance and validates it immediately, so a bad license throws on
 * first access. Validate can be called again to re-read the file and repeat every check.
 * GetExpirationText summarizes the loaded module's expiry for logging.
 */
using Service.Ezdrp;
using System;
using System.IO;
using System.Timers;

namespace Service.License
{
    public class LicenseManager
    {
        private const string ModuleName = "canon_ezdpuw";

        /// <summary>
        /// Computed once per instance at construction and compared verbatim with the license's
        /// ComputerID option.
        /// </summary>
        private readonly string ComputerID = ComputerId.GetComputerID();
        public readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(60);
        public LicenseObject License { get; private set; }
        private string LicensePath;
        private static LicenseManager _instance;
        private readonly ServiceOptions _options;

        private LicenseManager(ServiceOptions serviceOptions)
        {
            _options = serviceOptions;
        }

        /// <summary>
        /// Later calls return the first instance and ignore their options argument.
        /// </summary>
        public static LicenseManager GetInstance(ServiceOptions options)
        {
            if (_instance == null)
            {
                _instance = new LicenseManager(options);
                _instance.Initalize();
            }

            return _instance;
        }

        private void Initalize()
        {
            LicensePath = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "license.xml");
            Validate();
        }

        public void Validate()
        {
            LicenseReader lreader = new LicenseReader(LicensePath);
            // License is replaced before any check runs, so after a failed check it still holds
            // the newly read file.
            License = lreader.GetLicense();

            var cidOpt = License.GetOption("ComputerID");

            if (cidOpt == null || string.IsNullOrEmpty(cidOpt.Value))
                throw new Exception("Invalid cid value");

            if (ComputerID != cidOpt.Value)
                throw new Exception("Invalid cid value");

            var licenseModuleEzd = License.GetModule(ModuleName) ?? throw new Exception("License module not found");

            // Expiry is inclusive: validation fails once the current local time reaches the
            // module's date.
            if (DateTime.Now >= licenseModuleEzd.DateTime)
            {
                throw new Exception($"License for module has been expired");
            }

            var licenseOptionCount = License.GetOption("Count") ?? throw new Exception("License has invalid max users count");

            if (!int.TryParse(licenseOptionCount.Value, out int maxUsersCount))
            {
                throw new Exception("License has invalid max users count");
            }

            // Example: Count 5 with 6 configured users throws with (6 / 5), while exactly 5 users
            // passes.
            if (_options.Users.Count > maxUsersCount)
            {
                throw new Exception($"License exceed users limit ({_options.Users.Count} / {maxUsersCount})");
            }


        }

        private void ValidateDateTampering()
        {
        }

        public string GetExpirationText()
        {
            var date = License?.GetModule(ModuleName)?.DateTime;

            // A missing license or module, or a MinValue date, is reported as expired without
            // looking at the current time.
            if (date == null || date == DateTime.MinValue)
            {
                return $"License for module {ModuleName} has been expired";
            }

            if (date == DateTime.MaxValue)
            {
                return $"License for module {ModuleName} is unlimited";
            }

            string count = License?.GetOption("Count")?.Value ?? "0";

            // {date:d} prints the short date in the current culture; count falls back to 0 when
            // the Count option is absent.
            return $"License for module {ModuleName} is valid till {date:d} ({count} users)";
        }
    }
}
