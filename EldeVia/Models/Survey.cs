/*
 * Survey data made of a title and a list of pages.
 */
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class Survey
    {
        public string SurveyTitle { get; set; }
        public IList<SurveyPage> Pages { get; set; }
    }
}
