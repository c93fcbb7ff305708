/*
 * Confirmation data, with display flags derived from the two sales fields.
 */
using System;

namespace EldeVia.Models
{
	public class Confirmation
	{
		public string Title { get; set; }
		public string SalesSource { get; set; }
		public string SalesEvent { get; set; }
		public bool ShowSalesEvent { get { return !string.IsNullOrWhiteSpace(SalesEvent); } }
		public bool ShowSalesSource { get { return !string.IsNullOrWhiteSpace(SalesSource); } }

		public bool ShowSRWarning
		{
			get
			{
				// The warning is hidden when SalesSource is exactly "Sales Lead", or when both
				// fields are filled. A blank SalesEvent with SalesSource "Web" shows it.
				if((!string.IsNullOrWhiteSpace(SalesSource) && SalesSource.Equals("Sales Lead"))
					|| (!string.IsNullOrWhiteSpace(SalesEvent) && !string.IsNullOrWhiteSpace(SalesSource))) return false;
				return true;
			}
		}
	}
}
