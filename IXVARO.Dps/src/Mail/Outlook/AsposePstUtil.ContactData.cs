using System;
using System.Collections.Generic;
using Aspose.Email.Mapi;
using IXVARO.Dps.Mail.Meta;
using VELMELIA.Logging;

namespace IXVARO.Dps.Mail.Outlook
{
    /// <summary>
    /// Contact and distribution list data read from a message's MAPI properties. Contact fields
    /// come from the fixed contact tags (PR_COMPANY_NAME, PR_TITLE, ...); the fields Outlook keeps
    /// only in named properties (e-mail addresses, street addresses) stay empty. A distribution
    /// list's members live only in named properties too, so its member list stays empty.
    /// </summary>
    public static partial class AsposePstUtil
    {
        private static void GetContactData(MapiMessage message, DpsEmail doc)
        {
            try
            {
                GetDefaultContactData(doc);
                var c = doc.ContactData;
                c.DisplayName = ContactText(message, 0x3001);
                c.GovernmentId = ContactText(message, 0x3A07);
                c.BusinessPhone = ContactText(message, 0x3A08);
                c.HomePhone = ContactText(message, 0x3A09);
                c.Company = ContactText(message, 0x3A16);
                c.JobTitle = ContactText(message, 0x3A17);
                c.DepartmentName = ContactText(message, 0x3A18);
                c.OfficeLocation = ContactText(message, 0x3A19);
                c.BusinessPhone2 = ContactText(message, 0x3A1B);
                c.CellularPhone = ContactText(message, 0x3A1C);
                c.BusinessFax = ContactText(message, 0x3A24);
                c.HomeFax = ContactText(message, 0x3A25);
                c.AssistantPhone = ContactText(message, 0x3A2E);
                c.HomePhone2 = ContactText(message, 0x3A2F);
                c.AssistantName = ContactText(message, 0x3A30);
                c.DisplayNamePrefix = ContactText(message, 0x3A45);
                c.Spouse = ContactText(message, 0x3A48);
                c.CustomerId = ContactText(message, 0x3A4A);
                c.ManagerName = ContactText(message, 0x3A4E);
                c.PersonalHomePage = ContactText(message, 0x3A50);
                c.BusinessHomePage = ContactText(message, 0x3A51);
                c.CompanyMainPhone = ContactText(message, 0x3A57);
                c.WeddingAnniversary = (message.GetPropertyDateTime(0x3A410040) ?? new DateTime()).ToValidatedUniversalTime();
                c.Birthday = (message.GetPropertyDateTime(0x3A420040) ?? new DateTime()).ToValidatedUniversalTime();
            }
            catch (Exception ex)
            {
                Log.Warning($"Failed to retrieve Contact content for message {message.DisplayName}. {ex}");
                doc.Exceptions.Add(new ContentExtractonException("Failed to retrieve Contact content for message.", ex));
                GetDefaultContactData(doc);
            }
        }

        private static void GetDistributionListData(MapiMessage message, DpsEmail doc)
        {
            doc.DistributionList = new List<DistributionListMember>();
        }

        /// <summary>
        /// The Unicode (001F) or 8-bit (001E) string property with that id, else empty.
        /// </summary>
        private static string ContactText(MapiMessage message, long propertyId)
        {
            if (message.Properties.TryGetValue((propertyId << 16) | 0x001F, out var unicode))
                return unicode.ToString() ?? string.Empty;
            return message.Properties.TryGetValue((propertyId << 16) | 0x001E, out var ansi) ? ansi.ToString() ?? string.Empty : string.Empty;
        }
    }
}
