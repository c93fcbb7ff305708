/*
 * Plain record of a menu entry: its display name, page and Ref text.
 */
namespace EldeVia.Models
{
    public class MenuItem
    {
        public string Name { get; set; }
        public string Page { get; set; }
        public string Ref { get; set; }
    }
}
