/*
 * Bindable in-app notification built on ObservableModel. The timestamp lives in a DateTime field
 * behind a private _date property, and the public Date string both renders it relative to the
 * current clock and parses incoming text back into it. MarkedAsRead drives two computed display
 * values, ReadText and DotColor, and raises their names whenever it changes. The other setters
 * skip unchanged values and raise their own names.
 */
using System;

namespace EldeVia.Models
{
    public class PushNotification : ObservableModel
    {
        private int _id;
        private DateTime _ntfctnDate;
        private string _title;
        private string _body;
        private string _channel;
        private string _link;
        private bool _markedAsRead;
        private string _appPage;
        private int? _entityId;

        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Private wrapper around _ntfctnDate; assigning it raises Date so the formatted text
        /// refreshes.
        /// </summary>
        private DateTime _date
        {
            get { return this._ntfctnDate; }
            set
            {
                if (DateTime.Equals(this._ntfctnDate, value))
                    return;
                this._ntfctnDate = value;
                OnPropertyChanged("Date");
                OnPropertyChanged("_date");
            }
        }

        public string Date
        {
            get {
                // Measured against the local clock at read time, so the text does not update until
                // Date is raised again. The same calendar day gives "Today | time", an elapsed
                // span under seven whole days gives the weekday name, and anything older gives
                // month/day/year. A notification six days and twenty hours old has Days of 6 and
                // shows its weekday; a future time has negative Days and also shows its weekday.
                var currentDateTime = DateTime.Now;
                var diffrence = currentDateTime - _date;
                if (_date.Date == currentDateTime.Date)
                    return $"Today | {_date.ToShortTimeString()}";
                else if (diffrence.Days < 7)
                    return $"{_date.DayOfWeek.ToString()} | {_date.ToShortTimeString()}";
                else
                    return $"{_date.ToString("M/dd/yyyy")} | {_date.ToShortTimeString()}";
            }
            set
            {
                // Incoming text equal to the current display string is ignored; other text goes
                // through DateTime.Parse, which throws when it can't read it, and the _date setter
                // already raises Date before the next call raises it again.
                if(string.Equals(this.Date,value, StringComparison.Ordinal))
                    return;
                this._date= DateTime.Parse(value);
                OnPropertyChanged("Date");
            }
        }
        

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                if (string.Equals(_body, value, StringComparison.Ordinal))
                    return;
                _body = value;
                OnPropertyChanged("Body");
            }
        }

        public string Channel
        {
            get { return _channel; }
            set
            {
                if (string.Equals(_channel, value, StringComparison.Ordinal))
                    return;
                _channel = value;
                OnPropertyChanged("Channel");
            }
        }

        public string Link
        {
            get { return _link; }
            set
            {
                if (string.Equals(_link, value, StringComparison.Ordinal))
                    return;
                _link = value;
                OnPropertyChanged("Link");
            }
        }

        public bool MarkedAsRead
        {
            get { return _markedAsRead; }
            set
            {
                if (_markedAsRead == value)
                    return;
                _markedAsRead = value;
                // ReadText and DotColor are computed from this flag, so both are raised with it.
                OnPropertyChanged("ReadText");
                OnPropertyChanged("DotColor");
                OnPropertyChanged("MarkedAsRead");
            }
        }

        public string ReadText
        {
            get
            {
                // A true flag yields "Unread" and a false flag yields "Read".
                return _markedAsRead ? "Unread" : "Read";
            }
        }

        public string AppPage
        {
            get { return _appPage; }
            set
            {
                if (string.Equals(_appPage, value, StringComparison.Ordinal))
                    return;
                _appPage = value;
                OnPropertyChanged("AppPage");
            }
        }

        public int? EntityId
        {
            get { return _entityId; }
            set
            {
                // object.Equals boxes both values, treating two nulls as equal and comparing
                // numbers by value.
                if (object.Equals(_entityId, value))
                    return;
                _entityId = value;
                OnPropertyChanged("EntityId");
            }
        }
		
		public string DotColor
        {
            get
            {
                // Unread and read notifications get two different fixed hex color strings.
                if (!MarkedAsRead)
                    return "#860D0E";
                else
                    return "#ffffff";
            }
        }
    }
}
