using System.Collections.Generic;

namespace Service.Ezdrp
{
    /// <summary>
    /// Settings of the "Service" section.
    /// </summary>
    public class ServiceOptions
    {
        public List<ClientUser> Users { get; set; } = new();
        public string UploadPath { get; set; }
        public List<string> Extensions { get; set; } = new();
        public string Filename { get; set; }
        public string ApiUrl { get; set; }

        public IEnumerable<ClientUser> GetUsers()
        {
            return Users;
        }

        /// <summary>
        /// Fills the placeholders {barcode}, {computer}, {login} and {extension} of Filename;
        /// extension comes with its dot, e.g. ".pdf".
        /// </summary>
        public string GetParsedFilename(string barcode, string computer, string login, string extension)
        {
            return Filename
                .Replace("{barcode}", barcode)
                .Replace("{computer}", computer)
                .Replace("{login}", login)
                .Replace("{extension}", extension);
        }
    }
}
