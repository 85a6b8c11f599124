/*
 * Buffers upload jobs as work items in a bounded channel and defines how each job is sent to the
 * remote document API. Producers call Add with a job, or call Reload to rebuild jobs from files
 * left in the upload tree. A consumer pulls delegates through Get and invokes them with a
 * cancellation token. Each delegate runs SendToApi, which uploads a job's files in parallel,
 * deletes each file that succeeded, and finally removes the job directory if it is empty.
 */
using ezd.api.App.MODEL.Dto;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Service.Ezdrp;
using Service.Models;
using System.Threading.Channels;

namespace Service.Services
{
    public class SendQueue : ISendQueue
    {
        private readonly Channel<Func<CancellationToken, ValueTask>> _queue;
        private readonly ILogger<SendQueue> _logger;
        private readonly ServiceOptions _options;
        private readonly ApiClient _client;

        public SendQueue(ILogger<SendQueue> logger, IOptions<ServiceOptions> options, ApiClient client)
        {
            _logger = logger;
            _options = options.Value;
            _client = client;

            // At most 20 work items wait in the channel; in Wait mode, WriteAsync suspends the
            // producer until the consumer reads one, so no work is dropped.
            var queueOptions = new BoundedChannelOptions(20)
            {
                FullMode = BoundedChannelFullMode.Wait
            };

            _queue = Channel.CreateBounded<Func<CancellationToken, ValueTask>>(queueOptions);
        }

        private async ValueTask Add(Func<CancellationToken, ValueTask> workItem)
        {
            ArgumentNullException.ThrowIfNull(workItem);
            await _queue.Writer.WriteAsync(workItem);
        }

        public async ValueTask Add(UploadJob job)
        {
            if (job.Items.Count > 0)
            {
                // The lambda only captures the job; nothing is sent until the consumer dequeues
                // and invokes it.
                await Add(ct => SendToApi(job, ct));
                _logger.LogInformation("[{guid}] Job sent by {user} containing {count} files has been added to queue", job.Id, job.User, job.Items.Count);
            }
            else
            {
                // An empty job never enters the queue, but its directory is still removed if it
                // holds no files.
                job.CleanUploadDirectory();
            }
        }

        public async ValueTask<Func<CancellationToken, ValueTask>> Get(CancellationToken cancellationToken)
        {
            return await _queue.Reader.ReadAsync(cancellationToken);
        }

        public async Task Reload(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Trying to reload queue from upload directory...");

            foreach (var user in _options.GetUsers())
            {
                try
                {
                    // Jobs live under UploadPath/Computer/Login, and each subdirectory there
                    // becomes one job.
                    string userUploadPath = Path.Combine(_options.UploadPath, user.Computer, user.Login);

                    if (!Directory.Exists(userUploadPath))
                        continue;

                    string[] uploadDirectories = Directory.GetDirectories(userUploadPath);

                    foreach (string uploadDirectory in uploadDirectories)
                    {
                        UploadJob job = new(user, uploadDirectory);
                        string[] files = Directory.GetFiles(uploadDirectory);

                        foreach (string file in files)
                        {
                            // Extensions are compared without the dot, as returned by the file
                            // system, e.g. scan.PDF gives PDF; files with unlisted extensions are
                            // left out of the job and stay on disk.
                            string extension = Path.GetExtension(file).Replace(".", "");

                            if (_options.Extensions.Contains(extension))
                            {
                                // The file name without its extension is the barcode, e.g.
                                // 12345.pdf is looked up as 12345.
                                UploadItem item = new(Path.GetFileNameWithoutExtension(file), file);
                                job.Items.Add(item);
                            }
                        }

                        // This may wait while the queue is full, so Reload only completes as the
                        // consumer drains items.
                        await Add(job);
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one user is logged and the loop moves on to the next user;
                    // jobs already queued for this user stay queued.
                    _logger.LogError(ex, "Cannot reload jobs for {user}", user);
                }
            }

            _logger.LogInformation("Queue was reloaded!");
        }

        private async ValueTask SendToApi(UploadJob job, CancellationToken ct)
        {
            _logger.LogInformation("[{guid}] Job has been started", job.Id);

            try
            {
                // Items run concurrently with the default degree of parallelism; each item's
                // errors are caught inside the body, so one failed file does not stop the others.
                await Parallel.ForEachAsync(job.Items, async (item, ct) =>
                {
                    try
                    {
                        // A ResultStatus of -1 from any API call means failure; IdDokumentu from
                        // this search identifies the document for the later calls.
                        var wyszukaj = await _client.WyszukajWplyw(item.Barcode);

                        if (wyszukaj.ResultStatus == -1)
                        {
                            throw new ApiException(wyszukaj.ResultMessage);
                        }

                        // Renaming is optional, and its failure only logs a warning; the
                        // attachment upload still runs.
                        if (!string.IsNullOrEmpty(_options.Filename))
                        {
                            string remoteFilename = _options.GetParsedFilename(item.Barcode, job.User.Computer, job.User.Login, Path.GetExtension(item.FilePath));
                            _logger.LogInformation("[{guid}] Transform filename for {barcode} to {filename}", job.Id, item.Barcode, remoteFilename);

                            var dokument = await _client.AktualizujDokumentNazwa(wyszukaj.IdDokumentu, remoteFilename);

                            if (dokument.ResultStatus == -1)
                            {
                                _logger.LogWarning("[{guid}] Cannot change filename for {barcode}: {message}", job.Id, item.Barcode, dokument.ResultMessage);
                            }
                        }

                        var zalacznik = await _client.AktualizujZalacznik(wyszukaj.IdDokumentu, item.FilePath);

                        if (zalacznik.ResultStatus == -1)
                        {
                            throw new ApiException(zalacznik.ResultMessage);
                        }

                        _logger.LogInformation("[{guid}] Uploading {barcode} to EZD PUW completed", job.Id, item.Barcode);
                        // Only a successfully uploaded file is deleted; a failed one stays, so its
                        // directory survives cleanup and a later Reload builds a job for it again.
                        File.Delete(item.FilePath);
                    }
                    catch (ApiException ex)
                    {
                        _logger.LogError("[{guid}] Uploading {barcode} to EZD PUW failed (API): {message}", job.Id, item.Barcode, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("[{guid}] Uploading {barcode} to EZD PUW failed: {message}", job.Id, item.Barcode, ex.Message);
                    }
                });

                _logger.LogInformation("[{guid}] Job has been completed", job.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{guid}] Job cannot be completed", job.Id);
            }
            finally
            {
                // Runs even after an error, but removes the directory only when all its files have
                // been deleted.
                job.CleanUploadDirectory();
            }
        }
    }
}
