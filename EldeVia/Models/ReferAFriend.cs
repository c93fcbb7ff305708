/*
 * Content for a referral screen: image, title, numbered description entries, share link and body,
 * and notes. Each Description pairs its text with a list number kept as a string.
 */
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class ReferAFriend
    {
        public string ImgUrl { get; set; }
        public string Title { get; set; }
        public IList<Description> OrderedList { get; set; }
        public string ShareLink { get; set; }
        public string ShareBody { get; set; }
        public string Notes { get; set; }
    }

    public class Description
    {
        public string Desc { get; set; }
        public string ListNumber { get; set; }
    }
}
