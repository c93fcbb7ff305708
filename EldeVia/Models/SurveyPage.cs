/*
 * One survey page with optional text block and question, answer choices, button text, and flags
 * for multiple choice, back navigation and no-selection errors.
 */
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class SurveyPage
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string TextBlock { get; set; }
        /// <summary>
        /// Computed on each read; true only when the text has a non-whitespace character.
        /// </summary>
        public bool TextBlockIsVisible => !string.IsNullOrWhiteSpace(TextBlock);
        public string Question { get; set; }
        public bool QuestionIsVisible => !string.IsNullOrWhiteSpace(Question);
        public IList<Answers> AnswersObj { get; set; }
        public string Button { get; set; }
        public bool IsMultipleChoice { get; set; }
        public bool HasBackButton { get; set; }
        public string NoSelectionError { get; set; }
    }
}
