/*
 * A Device entry of the license, holding only its Name attribute.
 */
namespace Service.License
{
    public class ItemDevice
    {
        public string Name { get; set; }
    }
}
