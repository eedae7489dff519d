/*
 * Stores a contact card's names, employer details, addresses, phone and fax numbers, e-mail
 * addresses and personal dates, and turns them into a label-to-value dictionary. The instance
 * GetFields override passes only the date format to the static GetFields. Because
 * includeTimeStamps is not consulted, Birthday and Anniversary are always offered to
 * AddIfDateIsValid. Entries are offered in a fixed sequence: identity, organization, identifiers,
 * addresses, phones, faxes, e-mail and personal data. Several keys differ from the property names.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Contact : MetaContainerBase
    {
        #region [Properties]

        // BASIC CONTACT FIELDS
        public string Company { get; set; }
        public string JobTitle { get; set; }
        public string DisplayName { get; set; }  // file as
        public string DisplayNamePrefix { get; set; }  //mr, miss, etc

        // BUSINESS SECTION
        public string BusinessAddress { get; set; }
        public string BusinessHomePage { get; set; }
        public string BusinessFax { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhone2 { get; set; }
        public string CompanyMainPhone { get; set; }
        public string OfficeLocation { get; set; }
        public string CellularPhone { get; set; }

        // HOME/OTHER SECTION
        public string HomeAddress { get; set; }
        public string OtherAddress { get; set; }
        public string HomeFax { get; set; }
        public string HomePhone { get; set; }
        public string HomePhone2 { get; set; }

        //HR SECTION
        public string AssistantName { get; set; }
        public string AssistantPhone { get; set; }

        //PERSONAL INFO SECTION
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
        public string PersonalHomePage { get; set; }  // URL line #1
        public string InstantMessengerAddress { get; set; }  // type on contact details page/im address
        public string Spouse { get; set; }

        //SHORT NUMBER FIELDS
        public string GovernmentId { get; set; }
        public string CustomerId { get; set; }

        //ORG NUMBER FIELDS
        public string DepartmentName { get; set; }
        public string ManagerName { get; set; }

        //e-Mail ADDRESSES
        public string ContactEmail { get; set; }
        public string ContactEmailDisplayAs { get; set; }
        public string ContactEmail2 { get; set; }
        public string ContactEmail2DisplayAs { get; set; }
        public string ContactEmail3 { get; set; }
        public string ContactEmail3DisplayAs { get; set; }

        #endregion


        #region [Constructors]

        /// <summary>
        /// The chained assignment sets every string property to an empty string in one statement;
        /// the section comments inside it only group the names. Birthday and WeddingAnniversary are
        /// DateTime values and keep their default.
        /// </summary>
        public Contact()
        {
            // BASIC CONTACT FIELDS
            JobTitle =
            Company =
            DisplayName =
            DisplayNamePrefix =
            
            // BUSINESS SECTION
            BusinessHomePage =
            BusinessAddress =
            BusinessFax =
            BusinessPhone =
            BusinessPhone2 =
            CompanyMainPhone =
            OfficeLocation =
            CellularPhone =

            // HOME/OTHER SECTION
            HomeAddress =
            OtherAddress =
            HomeFax =
            HomePhone =
            HomePhone2 =

            //HR SECTION
            AssistantName =
            AssistantPhone =
            Spouse =

            //PERSONAL INFO
            PersonalHomePage =
            InstantMessengerAddress =

            //CLASSIFICATION FIELDS
            GovernmentId =
            CustomerId =
            DepartmentName =
            ManagerName =

            //e-Mail ADDRESSES
            ContactEmail =
            ContactEmailDisplayAs =
            ContactEmail2 =
            ContactEmail2DisplayAs =
            ContactEmail3 =
            ContactEmail3DisplayAs = "";
        }

        #endregion


        #region [MetaContainerBase Implementation]

        /// <summary>
        /// includeTimeStamps exists only to match the base signature; it is not passed on.
        /// </summary>
        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this, dateTimeFormat);
        }

        #endregion
        

        #region [Methods]

        /// <summary>
        /// DisplayNamePrefix and the three ContactEmail DisplayAs properties are never read here,
        /// so they never reach the dictionary.
        /// </summary>
        public static Dictionary<string, string> GetFields(Contact contactData, string dateTimeFormat = "F")
        {
            var fields = new Dictionary<string, string>();

            // DisplayName is published as Full Name, DepartmentName as Department and ManagerName
            // as Manager.
            AddIfNotNullOrWhiteSpace(fields, "Full Name", contactData.DisplayName);
            AddIfNotNullOrWhiteSpace(fields, "Job Title", contactData.JobTitle);
            AddIfNotNullOrWhiteSpace(fields, "Department", contactData.DepartmentName);
            AddIfNotNullOrWhiteSpace(fields, "Manager", contactData.ManagerName);

            AddIfNotNullOrWhiteSpace(fields, "Company", contactData.Company);
            AddIfNotNullOrWhiteSpace(fields, "Office Location", contactData.OfficeLocation);

            AddIfNotNullOrWhiteSpace(fields, "Government Id", contactData.GovernmentId);
            AddIfNotNullOrWhiteSpace(fields, "Customer Id", contactData.CustomerId);

            AddIfNotNullOrWhiteSpace(fields, "Business Home Page", contactData.BusinessHomePage);
            AddIfNotNullOrWhiteSpace(fields, "Business Address", contactData.BusinessAddress);
            AddIfNotNullOrWhiteSpace(fields, "Home Address", contactData.HomeAddress);
            AddIfNotNullOrWhiteSpace(fields, "Other Address", contactData.OtherAddress);

            AddIfNotNullOrWhiteSpace(fields, "Company Phone", contactData.CompanyMainPhone);
            // Phone keys drop the Phone suffix: BusinessPhone becomes Business, AssistantPhone
            // becomes Assistant and CellularPhone becomes Mobile. The assistant's name is added
            // later as Assistant Name, so the two assistant keys stay distinct.
            AddIfNotNullOrWhiteSpace(fields, "Business", contactData.BusinessPhone);
            AddIfNotNullOrWhiteSpace(fields, "Business2", contactData.BusinessPhone2);
            AddIfNotNullOrWhiteSpace(fields, "Assistant", contactData.AssistantPhone);
            AddIfNotNullOrWhiteSpace(fields, "Home", contactData.HomePhone);
            AddIfNotNullOrWhiteSpace(fields, "Home2", contactData.HomePhone2);
            AddIfNotNullOrWhiteSpace(fields, "Mobile", contactData.CellularPhone);
            
            AddIfNotNullOrWhiteSpace(fields, "Business Fax", contactData.BusinessFax);
            AddIfNotNullOrWhiteSpace(fields, "Home Fax", contactData.HomeFax);

            // The three addresses become E-Mail, E-Mail2 and E-Mail3.
            AddIfNotNullOrWhiteSpace(fields, "E-Mail", contactData.ContactEmail);
            AddIfNotNullOrWhiteSpace(fields, "E-Mail2", contactData.ContactEmail2);
            AddIfNotNullOrWhiteSpace(fields, "E-Mail3", contactData.ContactEmail3);
            AddIfNotNullOrWhiteSpace(fields, "IM Address", contactData.InstantMessengerAddress);

            // Both dates use the caller's dateTimeFormat, "F" unless one is given. A freshly
            // constructed Contact passes DateTime.MinValue for each, and AddIfDateIsValid decides
            // whether that is added.
            AddIfDateIsValid(fields, "Birthday", contactData.Birthday, dateTimeFormat);
            AddIfDateIsValid(fields, "Anniversary", contactData.WeddingAnniversary, dateTimeFormat);
            AddIfNotNullOrWhiteSpace(fields, "Spouse", contactData.Spouse);
            AddIfNotNullOrWhiteSpace(fields, "Assistant Name", contactData.AssistantName);

            AddIfNotNullOrWhiteSpace(fields, "Personal Home Page", contactData.PersonalHomePage);
            
            return fields;
        }

        #endregion
    }
}
