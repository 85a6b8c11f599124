using EzdApi;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Service.Ezdrp;
using Service.Services;
using Xunit;

namespace Service.Tests
{
    public class SendTests
    {
        [Fact]
        public async Task SendServiceUploadsWaitingFilesAndCleansUp()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string attachments = Path.Combine(root, "attachments");
            string userDir = Path.Combine(root, "upload", "PC01", "jkowalski");
            string batch = Directory.CreateDirectory(Path.Combine(userDir, "batch1")).FullName;
            string emptyBatch = Directory.CreateDirectory(Path.Combine(userDir, "batch2")).FullName;
            string[] pdfs = { Path.Combine(batch, "BC1.pdf"), Path.Combine(batch, "BC2.pdf"), Path.Combine(batch, "UNKNOWN.pdf") };
            File.WriteAllBytes(pdfs[0], new byte[] { 1, 2, 3 });
            File.WriteAllBytes(pdfs[1], new byte[] { 4, 5 });
            File.WriteAllBytes(pdfs[2], new byte[] { 6 });
            File.WriteAllText(Path.Combine(batch, "BC1.txt"), "note");

            // Only BC1 and BC2 are registered, as ids 11 and 12, so the lookup for UNKNOWN gets
            // ResultStatus -1.
            using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("AttachmentsPath", attachments)
                .UseSetting("Documents:BC1", "11")
                .UseSetting("Documents:BC2", "12"));
            // Extensions are given without a dot. The template turns BC1, PC01, jkowalski and
            // ".pdf" into "BC1_PC01_jkowalski.pdf".
            var options = new ServiceOptions
            {
                UploadPath = Path.Combine(root, "upload"),
                Extensions = { "pdf" },
                Filename = "{barcode}_{computer}_{login}{extension}",
                Users = { new ClientUser { Computer = "PC01", Login = "jkowalski" } }
            };
            // The client from the factory sends its requests to the in-memory server, with its
            // BaseAddress already set.
            var queue = new SendQueue(NullLogger<SendQueue>.Instance, Options.Create(options), new ApiClient(factory.CreateClient()));
            var service = new SendService(NullLogger<SendService>.Instance, queue);

            await service.StartAsync(CancellationToken.None);
            // Polls up to 300 times at 100 ms, about 30 s, until both known PDFs are gone and
            // batch2 is removed. If time runs out, the asserts below fail instead.
            for (int i = 0; i < 300 && (pdfs.Take(2).Any(File.Exists) || Directory.Exists(emptyBatch)); i++)
            {
                await Task.Delay(100);
            }
            await service.StopAsync(CancellationToken.None);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(attachments, "11", "BC1.pdf")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(attachments, "12", "BC2.pdf")));
            // Only two id folders exist, so the unknown barcode produced no attachment.
            Assert.Equal(new[] { "11", "12" }, Directory.GetDirectories(attachments).Select(Path.GetFileName).Order());
            var names = factory.Services.GetRequiredService<DocumentRegister>().Names;
            Assert.Equal("BC1_PC01_jkowalski.pdf", names[11]);
            Assert.Equal("BC2_PC01_jkowalski.pdf", names[12]);
            Assert.DoesNotContain(pdfs.Take(2), File.Exists);
            // The file whose barcode is not registered must stay in place.
            Assert.True(File.Exists(pdfs[2]));
            // A .txt file is not among the Extensions, so it is left alone even though its barcode
            // is known.
            Assert.True(File.Exists(Path.Combine(batch, "BC1.txt")));
            Assert.False(Directory.Exists(emptyBatch));
        }
    }
}
