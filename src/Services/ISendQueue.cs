/*
 * Queue of upload jobs whose Get hands back each job as a delegate run with a cancellation token.
 */
using Service.Models;

namespace Service.Services
{
    public interface ISendQueue
    {
        ValueTask Add(UploadJob job);
        ValueTask<Func<CancellationToken, ValueTask>> Get(CancellationToken cancellationToken);
        Task Reload(CancellationToken cancellationToken);
    }
}
