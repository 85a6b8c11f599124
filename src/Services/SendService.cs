/*
 * Hosted background task that drains the send queue one work item at a time until shutdown. It
 * starts a reload of leftover uploads without awaiting it, so reloading and consuming run at the
 * same time.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Service.Services
{
    public class SendService : BackgroundService
    {
        private readonly ILogger<SendService> _logger;
        private readonly ISendQueue _queue;

        public SendService(ILogger<SendService> logger, ISendQueue queue)
        {
            _logger = logger;
            _queue = queue;
        }

        protected override async Task ExecuteAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            _logger.LogInformation("SendService is running.");

            // Not awaited because Reload's Add calls block once 20 items are queued, and only this
            // loop frees space.
            _ = _queue.Reload(token);

            while (!token.IsCancellationRequested)
            {
                // Waits for the next item; on cancellation Get throws OperationCanceledException,
                // which leaves the loop from outside the try below.
                var workItem = await _queue.Get(token);

                try
                {
                    await workItem(token);
                }
                catch (Exception ex)
                {
                    // Errors from a work item are logged, and the loop continues with the next
                    // item.
                    _logger.LogError(ex,
                        "Error occurred executing {WorkItem}.", nameof(workItem));
                }
            }
        }

        public override async Task StopAsync(CancellationToken token)
        {
            _logger.LogInformation("SendService is stopping.");

            await base.StopAsync(token);
        }
    }
}
