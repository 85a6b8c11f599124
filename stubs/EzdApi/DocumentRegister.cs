// Stand-in for the EZD server (not the real EZD): its register of incoming documents.
using System.Collections.Concurrent;

namespace EzdApi
{
    /// <summary>
    /// Incoming documents from the "Documents" setting (barcode to IdDokumentu) and the names
    /// given to them; safe for concurrent calls.
    /// </summary>
    public class DocumentRegister
    {
        private readonly Dictionary<string, int> _documents;

        public ConcurrentDictionary<int, string> Names { get; } = new();

        public DocumentRegister(IConfiguration configuration)
        {
            _documents = configuration.GetSection("Documents").GetChildren().ToDictionary(x => x.Key, x => int.Parse(x.Value));
        }

        public int? Find(string barcode)
        {
            return _documents.TryGetValue(barcode, out int idDokumentu) ? idDokumentu : null;
        }

        public bool Contains(int idDokumentu)
        {
            return _documents.ContainsValue(idDokumentu);
        }
    }
}
