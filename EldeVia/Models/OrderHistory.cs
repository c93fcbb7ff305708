/*
 * One row of an order history list: id, type, date text, optional amount and a command attached to
 * each row.
 */
using System;
using System.Windows.Input;

namespace EldeVia.Models
{
    public class OrderHistory
    {
        public int Id { get; set; }
        public string Type { get; set; }
        private string _date { get; set; }
        public string Date
        {
            get { return _date; }
            set
            {
                // DateTime.Parse uses the current culture and throws on null or unreadable text;
                // only the short date string is kept, so any time of day is dropped.
                _date = DateTime.Parse(value).ToShortDateString();
            }
        }
        public decimal? Amount { get; set; }
        public string AmountWithDollarSign
        {
            get
            {
                // A null Amount formats as an empty string; negative amounts use the culture's
                // negative currency pattern.
                if (this.Amount < 0)
                    return string.Format("{0:C}", Amount) ?? "";
                return string.Format("{0:C}", Amount);
            }
        }
        public ICommand SelectedCommand { get; set; }
    }
}
