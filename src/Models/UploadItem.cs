namespace Service.Models
{
    /// <summary>
    /// One file of an upload job; the barcode is the file name without its extension.
    /// </summary>
    public class UploadItem
    {
        public string Barcode { get; }
        public string FilePath { get; }

        public UploadItem(string barcode, string filePath)
        {
            Barcode = barcode;
            FilePath = filePath;
        }
    }
}
