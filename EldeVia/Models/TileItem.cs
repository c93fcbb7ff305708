/*
 * Display model for a category tile, with a selection command; NameUpperCase and AutomationText
 * are derived on each read.
 */
using System.Windows.Input;

namespace EldeVia.Models
{
    public class TileItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameUpperCase => Name?.ToUpper();
        public string Msg { get; set; }
        public string ImgUrl600 { get; set; }
        public int? ItemCount { get; set; }
        public ICommand TileSelectedCommand { get; set; }
        /// <summary>
        /// Name "Toys" with ItemCount 5 reads "Category: Toys. contains: 5items", and a null
        /// ItemCount leaves the count empty.
        /// </summary>
        public string AutomationText => $"Category: {Name}. contains: { ItemCount.ToString()}items";
    }
}
