/*
 * Plain slide item with text, link targets, an optional integer Ref, an image address, alt text
 * and a command to run on selection.
 */
using System.Windows.Input;

namespace EldeVia.Models
{
    public class PRINORASlider
    {
        public string DisplayText { get; set; }
        public string ButtonText { get; set; }
        public string Page { get; set; }
        public string Url { get; set; }
        public int? Ref { get; set; }
        public string ImgUrl200 { get; set; }
        public string PictureAltTag { get; set; }
        public ICommand SelectedCommand { get; set; }
    }
}
