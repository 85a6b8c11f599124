/*
 * Result of a barcode lookup, adding the found document's IdDokumentu.
 */
namespace ezd.api.App.MODEL.Dto
{
    public class WyszukajWplywDto : ResultDto
    {
        public int IdDokumentu { get; set; }
    }
}
