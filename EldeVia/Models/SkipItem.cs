/*
 * Plain pair of a skip date and a message, both kept as text.
 */
namespace EldeVia.Models
{
    public class SkipItem
    {
        public string SkipDate { get; set; }
        public string SkipMessage { get; set; }
    }
}
