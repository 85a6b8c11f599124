/*
 * Wraps three EZD calls: find a document by barcode, rename it, and upload a file as its
 * attachment. All three go through Post, which sends the request object as JSON and reads the
 * answer into the given DTO. A ResultStatus of -1 comes back as a normal result, so callers must
 * check it themselves.
 */
using ezd.api.App.MODEL.Dto;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace Service.Ezdrp
{
    /// <summary>
    /// Client of the EZD API: each call POSTs JSON to the method's name under the HttpClient's
    /// BaseAddress; an HTTP status that is not a success throws.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Web defaults read property names case-insensitively; clearing the naming policy sends
        /// the anonymous objects' names unchanged, e.g. IdDokumentu rather than idDokumentu.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };
        private readonly HttpClient _client;

        public ApiClient(HttpClient client)
        {
            _client = client;
        }

        public Task<WyszukajWplywDto> WyszukajWplyw(string barcode)
        {
            // The relative method name resolves against BaseAddress, so an ApiUrl without a
            // trailing slash would have its last path segment replaced.
            return Post<WyszukajWplywDto>("WyszukajWplyw", new { Barcode = barcode });
        }

        public Task<ResultDto> AktualizujDokumentNazwa(int idDokumentu, string nazwa)
        {
            return Post<ResultDto>("AktualizujDokumentNazwa", new { IdDokumentu = idDokumentu, Nazwa = nazwa });
        }

        public async Task<ResultDto> AktualizujZalacznik(int idDokumentu, string filePath)
        {
            // The whole file is read into memory, and base64 grows it by about a third. A missing
            // file throws before any request is sent.
            byte[] tresc = await File.ReadAllBytesAsync(filePath);

            // Only the file name is sent, without its directory.
            return await Post<ResultDto>("AktualizujZalacznik", new { IdDokumentu = idDokumentu, NazwaPliku = Path.GetFileName(filePath), Tresc = Convert.ToBase64String(tresc) });
        }

        private async Task<T> Post<T>(string method, object request)
        {
            using HttpResponseMessage response = await _client.PostAsJsonAsync(method, request, _jsonOptions);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<T>(_jsonOptions);
        }
    }
}
