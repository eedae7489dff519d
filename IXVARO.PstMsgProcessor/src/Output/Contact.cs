/*
 * Holds a contact's fields as strings plus two dates, and reports which of them have been filled
 * in. The constructor sets every string to empty and both dates to DateTime.MinValue, and those
 * values act as the "unset" markers. IsDirty and ToString both walk the public properties by
 * reflection and apply the same test to each one. IsDirty stops at the first property that is set.
 * ToString prints every set property on its own "Name:\tValue" line.
 */
using System;
using System.Reflection;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
	public class Contact
	{
		/// <summary>
		/// Every property is given its "unset" value here. A new non-string property also needs its
		/// own case in IsDirty and ToString. Otherwise it falls into the default branch, where a
		/// DateTime.MinValue would still print as non-empty text and count as set.
		/// </summary>
		public Contact()
		{
			this.AssistantName = String.Empty;
			this.AssistantPhone = String.Empty;
			this.BusinessAddress = String.Empty;
			this.BusinessFax = String.Empty;
			this.BusinessHomePage = String.Empty;
			this.BusinessPhone = String.Empty;
			this.BusinessPhone2 = String.Empty;
			this.CellularPhone = String.Empty;
			this.Company = String.Empty;
			this.CompanyMainPhone = String.Empty;
			this.ContactEmail = String.Empty;
			this.ContactEmailDisplayAs = String.Empty;
			this.ContactEmail2 = String.Empty;
			this.ContactEmail2DisplayAs = String.Empty;
			this.ContactEmail3 = String.Empty;
			this.ContactEmail3DisplayAs = String.Empty;
			this.CustomerId = String.Empty;
			this.DepartmentName = String.Empty;
			this.DisplayName = String.Empty;
			this.DisplayNamePrefix = String.Empty;
			this.GovernmentId = String.Empty;
			this.HomeAddress = String.Empty;
			this.HomeFax = String.Empty;
			this.HomePhone = String.Empty;
			this.HomePhone2 = String.Empty;
			this.InstantMessengerAddress = String.Empty;
			this.JobTitle = String.Empty;
			this.ManagerName = String.Empty;
			this.OfficeLocation = String.Empty;
			this.OtherAddress = String.Empty;
			this.PersonalHomePage = String.Empty;
			this.Spouse = String.Empty;

			this.Birthday = DateTime.MinValue;
			this.WeddingAnniversary = DateTime.MinValue;
		}

		public string AssistantName { get; set; }
		public string AssistantPhone { get; set; }
		public DateTime Birthday { get; set; }
		public string BusinessAddress { get; set; }
		public string BusinessFax { get; set; }
		public string BusinessHomePage { get; set; }
		public string BusinessPhone { get; set; }
		public string BusinessPhone2 { get; set; }
		public string CellularPhone { get; set; }
		public string Company { get; set; }
		public string CompanyMainPhone { get; set; }
		public string ContactEmail { get; set; }
		public string ContactEmail2 { get; set; }
		public string ContactEmail2DisplayAs { get; set; }
		public string ContactEmail3 { get; set; }
		public string ContactEmail3DisplayAs { get; set; }
		public string ContactEmailDisplayAs { get; set; }
		public string CustomerId { get; set; }
		public string DepartmentName { get; set; }
		public string DisplayName { get; set; }
		public string DisplayNamePrefix { get; set; }
		public string GovernmentId { get; set; }
		public string HomeAddress { get; set; }
		public string HomeFax { get; set; }
		public string HomePhone { get; set; }
		public string HomePhone2 { get; set; }
		public string InstantMessengerAddress { get; set; }
		public string JobTitle { get; set; }
		public string ManagerName { get; set; }
		public string OfficeLocation { get; set; }
		public string OtherAddress { get; set; }
		public string PersonalHomePage { get; set; }
		public string Spouse { get; set; }
		public DateTime WeddingAnniversary { get; set; }

		/// <summary>
		/// Returns true as soon as one property is set. It returns false only when all strings are
		/// null or empty and both dates equal MinValue. A null string counts as unset, because the
		/// ?. operator turns it into a null text that IsNullOrEmpty accepts.
		/// </summary>
		public bool IsDirty()
		{
			foreach (var pi in typeof(Contact).GetProperties())
			{
				switch (pi.Name)
				{
					case "Birthday":
					case "WeddingAnniversary":
						// The cast unboxes the value, so it relies on these two properties being
						// DateTime.
						if ((DateTime) pi.GetValue(this) != DateTime.MinValue)
							return true;
						break;
					default:
						if (!String.IsNullOrEmpty(pi.GetValue(this)?.ToString()))
							return true;
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same test as IsDirty but collects output instead of stopping. For example, a
		/// contact with only JobTitle set to "Engineer" yields the single line
		/// "JobTitle:\tEngineer". A fresh contact yields an empty string.
		/// </summary>
		public override string ToString()
		{
			var output = new StringBuilder();
			foreach (var pi in typeof(Contact).GetProperties())
			{
				var output2 = false;
				switch (pi.Name)
				{
					case "Birthday":
					case "WeddingAnniversary":
						if ((DateTime) pi.GetValue(this) != DateTime.MinValue)
							output2 = true;
						break;
					default:
						if (!String.IsNullOrEmpty(pi.GetValue(this)?.ToString()))
							output2 = true;
						break;
				}
				// The value is read a second time here, purely for formatting.
				if (output2)
					output.AppendLine($"{pi.Name}:\t{pi.GetValue(this)}");
			}
			return output.ToString();
		}
	}
}
