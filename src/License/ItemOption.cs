/*
 * A license option: Name and Value, both read from the file as strings.
 */
namespace Service.License
{
    public class ItemOption
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
