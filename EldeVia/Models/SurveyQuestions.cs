/*
 * Bindable survey shapes. SurveyQuestions holds an id, the question text and a list of
 * RootAnswers. Answers is a per-choice view item with selection, an optional entry box, a
 * navigation target, a submit flag and a command. RootAnswers is a plain pair of Answer and
 * Details. Every bindable setter returns early on an unchanged value, strings compare ordinally,
 * and list and command properties compare by Equals. RootAnswers shares two property names with
 * Answers but raises no change notifications.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace EldeVia.Models
{
    public class SurveyQuestions : BindableBase
    {
        private int _suveryQuestionID;
        public int SuveryQuestionID
        {
            get { return _suveryQuestionID; }
            set
            {
                if (_suveryQuestionID == value)
                    return;
                _suveryQuestionID = value;
                OnPropertyChanged();
            }
        }

        private string _question;
        public string Question
        {
            get { return _question; }
            set
            {
                if (string.Equals(_question, value, System.StringComparison.Ordinal))
                    return;

                _question = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds RootAnswers, not the bindable Answers type, so edits to an item's Answer or
        /// Details inside this list notify nothing.
        /// </summary>
        private IList<RootAnswers> _answers;
        public IList<RootAnswers> Answers
        {
            get { return _answers; }
            set
            {
                // Reference check on the list: the same instance is ignored even if its items were
                // replaced.
                if (Equals(this.Answers, value))
                    return;

                _answers = value;
                OnPropertyChanged();
            }
        }
    }

    public class Answers : BindableBase
    {
        private string _answer;
        public string Answer
        {
            get { return _answer; }
            set
            {
                if (string.Equals(_answer, value, System.StringComparison.Ordinal))
                    return;

                _answer = value;
                OnPropertyChanged();
            }
        }

        private string _details;
        public string Details
        {
            get { return _details; }
            set
            {
                if (string.Equals(_details, value, System.StringComparison.Ordinal))
                    return;

                _details = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each Answers instance tracks its own selection; nothing here clears Selected on sibling
        /// answers.
        /// </summary>
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;

                _selected = value;
                OnPropertyChanged();
            }
        }

        private string _entryBoxLabel;
        public string EntryBoxLabel
        {
            get { return _entryBoxLabel; }
            set
            {
                if (string.Equals(_entryBoxLabel, value, System.StringComparison.Ordinal))
                    return;

                _entryBoxLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShowEntryBox and EntryBoxIsVisible are separate fields; setting one never updates the
        /// other.
        /// </summary>
        private bool _showEntryBox;
        public bool ShowEntryBox
        {
            get { return _showEntryBox; }
            set
            {
                if (_showEntryBox == value)
                    return;

                _showEntryBox = value;
                OnPropertyChanged();
            }
        }

        private bool _entryBoxIsVisible;
        public bool EntryBoxIsVisible
        {
            get { return _entryBoxIsVisible; }
            set
            {
                if (_entryBoxIsVisible == value)
                    return;

                _entryBoxIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain int, so an unset value reads as 0 and cannot be told apart from a real id of 0.
        /// </summary>
        private int _navigateToPageId;
        public int NavigateToPageId
        {
            get { return _navigateToPageId; }
            set
            {
                if (_navigateToPageId == value)
                    return;

                _navigateToPageId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stores the flag; no submission happens inside this setter.
        /// </summary>
        private bool _submitSurvey;
        public bool SubmitSurvey
        {
            get { return _submitSurvey; }
            set
            {
                if (_submitSurvey == value)
                    return;

                _submitSurvey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores the command only; the setter never executes it.
        /// </summary>
        private System.Windows.Input.ICommand _itemSelected;
        public System.Windows.Input.ICommand ItemSelected
        {
            get { return _itemSelected; }
            set
            {
                if (Equals(_itemSelected, value))
                    return;

                _itemSelected = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Not a BindableBase, with no Selected or entry box fields, only the two text values.
    /// </summary>
    public class RootAnswers
    {
        public string Answer { get; set; }
        public string Details { get; set; }
    }

}
