/*
 * Holds a survey result as bindable properties: its type, title, push notification id, title and
 * sent date, and its questions. Every setter goes through Prism's SetProperty, which stores the
 * value and raises PropertyChanged only when the new value differs from the current one.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace EldeVia.Models
{
    public class SurveyResult : BindableBase
    {
        private string _type;
        private string _surveyTitle;
        private int? _pushNotificationId;
        private string _pushNotificationTitle;
        private string _pushNotificationSentDate;
        private List<SurveyQuestions> _questions;

        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string SurveyTitle
        {
            get => _surveyTitle;
            set => SetProperty(ref _surveyTitle, value);
        }

        public int? PushNotificationId
        {
            get => _pushNotificationId;
            set => SetProperty(ref _pushNotificationId, value);
        }

        public string PushNotificationTitle
        {
            get => _pushNotificationTitle;
            set => SetProperty(ref _pushNotificationTitle, value);
        }

        public string PushNotificationSentDate
        {
            get => _pushNotificationSentDate;
            set => SetProperty(ref _pushNotificationSentDate, value);
        }

        /// <summary>
        /// Assigning a new list raises a change notification, but adding to or removing from the
        /// same list does not, because the reference stays equal.
        /// </summary>
        public List<SurveyQuestions> Questions
        {
            get => _questions;
            set => SetProperty(ref _questions, value);
        }
    }
}
