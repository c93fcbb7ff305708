/*
 * Image reference in two sizes with a title and alternate text.
 */
namespace EldeVia.Models
{
    public class PictureModel
    {
        public string ImageUrl { get; set; }
        public string FullSizeImageUrl { get; set; }
        public string Title { get; set; }
        public string AlternateText { get; set; }
    }
}
