/*
 * Runs as a hosted background task that enforces the license for the life of the application. It
 * obtains the shared LicenseManager, which validates on creation, and logs the expiry summary. It
 * then revalidates every CheckInterval, and any failure or cancellation stops the whole host.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Service.License;
using Service.Ezdrp;
using Microsoft.Extensions.Options;
using System.Threading;

namespace Service.Services
{
    public class LicenseService : BackgroundService
    {
        private readonly ILogger<LicenseService> _logger;
        private readonly IHostApplicationLifetime _lifetime;
        private readonly ServiceOptions _options;
        private LicenseManager _license;

        public LicenseService(ILogger<LicenseService> logger, IHostApplicationLifetime lifetime, IOptions<ServiceOptions> options)
        {
            _logger = logger;
            _lifetime = lifetime;
            _options = options.Value;
        }

        protected override async Task ExecuteAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            try
            {
                // First access validates the license file, so an invalid license throws here and
                // reaches the general handler before the timer starts.
                _license = LicenseManager.GetInstance(_options);

                _logger.LogInformation("LicenseService is running.");
                _logger.LogInformation("{expiration}", _license.GetExpirationText());

                using PeriodicTimer timer = new(_license.CheckInterval);

                // The first tick comes one full interval after start, so the first recheck happens
                // at 60 seconds; cancelling the token ends the wait with
                // OperationCanceledException.
                while (await timer.WaitForNextTickAsync(token))
                {
                    _license.Validate();
                }
            }
            catch (OperationCanceledException)
            {
                _lifetime.StopApplication();
            }
            catch (Exception ex)
            {
                // Only the message is logged, without the stack trace, before the host is told to
                // stop.
                _logger.LogError("LicenseService exception: {error}", ex.Message);
                _lifetime.StopApplication();
            }
        }

        public override async Task StopAsync(CancellationToken token)
        {
            _logger.LogInformation("LicenseService is stopping.");

            await base.StopAsync(token);
        }
    }
}
