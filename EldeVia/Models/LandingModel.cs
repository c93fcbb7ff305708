/*
 * Plain data holder pairing an image reference with a title and description text.
 */
namespace EldeVia.Models
{
    public class LandingModel
    {
        public string Image { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
