/*
 * Plain data classes with auto-properties and no change notification. RPNotification and SalesReps
 * are flat sets of strings, Source and Event each hold a single name, and SalesResponse groups
 * lists of SalesReps, Source and Event; Dummy has only an empty constructor.
 */
namespace EldeVia.Models
{
    public class Dummy
    {
        public Dummy()
        {
        }
    }

    public class RPNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string SentDate { get; set; }
        public string UpdateType { get; set; }
        public string Url { get; set; }
    }

    public class SalesReps
    {
        public string Name { get; set; }
        public string SalesRep { get; set; }
        public string PromoCode { get; set; }
        public string Event { get; set; }
        public string Source { get; set; }
    }

    public class Source
    {
        public string Name { get; set; }
    }

    public class Event
    {
        public string Name { get; set; }
    }

    public class SalesResponse
    {
        /// <summary>
        /// All three lists start null unless assigned.
        /// </summary>
        public System.Collections.Generic.List<SalesReps> SalesRepValues { get; set; }
        public System.Collections.Generic.List<Source> SourceValues { get; set; }
        public System.Collections.Generic.List<Event> EventValues { get; set; }
    }
}
