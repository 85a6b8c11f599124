// Stand-in for the EZD server (not the real EZD): answers the three calls that the service makes,
// over a register of incoming documents from its settings, and saves attachments to AttachmentsPath.
using EzdApi;

var builder = WebApplication.CreateBuilder(args);

builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddSingleton<DocumentRegister>();

var app = builder.Build();

app.MapPost("/WyszukajWplyw", (WyszukajWplywRequest request, DocumentRegister register) =>
{
    int? idDokumentu = register.Find(request.Barcode);

    return idDokumentu == null
        ? new WyszukajWplywResult(-1, $"No incoming document with barcode {request.Barcode}", 0)
        : new WyszukajWplywResult(0, "OK", idDokumentu.Value);
});

app.MapPost("/AktualizujDokumentNazwa", (AktualizujDokumentNazwaRequest request, DocumentRegister register, ILogger<DocumentRegister> logger) =>
{
    if (!register.Contains(request.IdDokumentu))
    {
        return new Result(-1, $"No document {request.IdDokumentu}");
    }

    register.Names[request.IdDokumentu] = request.Nazwa;
    logger.LogInformation("Document {id} renamed to {name}", request.IdDokumentu, request.Nazwa);

    return new Result(0, "OK");
});

app.MapPost("/AktualizujZalacznik", async (AktualizujZalacznikRequest request, DocumentRegister register, IConfiguration configuration) =>
{
    if (!register.Contains(request.IdDokumentu))
    {
        return new Result(-1, $"No document {request.IdDokumentu}");
    }

    string directory = Path.Combine(configuration["AttachmentsPath"], request.IdDokumentu.ToString());
    Directory.CreateDirectory(directory);
    await File.WriteAllBytesAsync(Path.Combine(directory, request.NazwaPliku), Convert.FromBase64String(request.Tresc));

    return new Result(0, "OK");
});

app.Run();

record WyszukajWplywRequest(string Barcode);
record AktualizujDokumentNazwaRequest(int IdDokumentu, string Nazwa);
record AktualizujZalacznikRequest(int IdDokumentu, string NazwaPliku, string Tresc);
record Result(int ResultStatus, string ResultMessage);
record WyszukajWplywResult(int ResultStatus, string ResultMessage, int IdDokumentu);

public partial class Program;
