/*
 * Carries only a survey Type string for a survey request.
 */
namespace EldeVia.Models
{
    public class SurveyRequest
    {
        public string Type { get; set; }
    }
}
