/*
 * Fixed text for a zip code check screen, returned as getter literals. confirmationMsg embeds
 * escaped double quotes, so the displayed text contains literal quote marks.
 */
namespace EldeVia.Models
{
    public class ServiceAreaPageStringResources
    {
        public string confirmationTitle { get { return "SERVICE AREA CONFIRMATION"; } }
        public string confirmationMsg { get { return "You're on the right track! Be a part of a Northwest tradition and get in on \"the secret\" (that weekly grocery delivery of fresh dairy and hand-selected products beats going to the store any day)."; } }

        public string confirmationInstructions { get { return "Enter your zip code to verify your home is in our service area."; } }

        public string confirmationBtn { get { return "CONTINUE"; } }
    }
}
