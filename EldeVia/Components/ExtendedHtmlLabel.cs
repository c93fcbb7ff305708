/*
 * Subclass of the plugin's HTML label that adds no behaviour of its own.
 */
using LabelHtml.Forms.Plugin.Abstractions;

namespace EldeVia.Components
{
    public class ExtendedHtmlLabel : HtmlLabel
    {
        public ExtendedHtmlLabel()
        {
        }
    }
}
