/*
 * Details of one order: its invoice lines, type, date and total, with each money value also
 * offered as a currency string in the current culture's format.
 */
using System;
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class OrderHistoryDetails
    {
        public List<InvoiceItem> Items { get; set; }
        public string Type { get; set; }
        private string _date { get; set; }
        public string Date
        {
            get { return _date; }
            set
            {
                // Parsed and reduced to the short date string in the same way as
                // OrderHistory.Date; unreadable input throws.
                _date = DateTime.Parse(value).ToShortDateString();
            }
        }
        public decimal? Total { get; set; }
        public string TotalWithDollarSign
        {
            get
            {
                return string.Format("{0:C}", Total);
            }
        }
    }

    public class InvoiceItem
    {
        public string Name { get; set; }
        public int? Qty { get; set; }
        public decimal? LineTotal { get; set; }
        public string TotalFormated
        {
            // A null LineTotal renders as an empty string.
            get { return string.Format("{0:C}", LineTotal); }
        }
    }
}
