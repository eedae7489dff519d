/*
 * Builds an MD5/SHA-1 fingerprint of an email-like item from the fields enabled in Flags.
 * HashEmail opens an incremental hash, appends each enabled field as lower-cased ASCII in a fixed
 * order, and finalizes it; the body is normalised according to HashVersion. The values are joined
 * with no separator, so the result depends on that order as well as on the values.
 * HashEmailContent hashes the body alone, and GenerateAttachmentContentHash reduces the attachment
 * MD5 list to a single value that HashEmail includes.
 */
using System;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Dps.Hashing
{
    public class DefaultMailHashProvider : IMailHashProvider, IHashProviderConfig
    {
        /// <summary>
        /// Shared by HashEmail and HashEmailContent, so one instance must not run both at the same
        /// time.
        /// </summary>
        private readonly IncrementalHashProvider _hash = new IncrementalHashProvider();

        /// <summary>
        /// All fields take part unless the caller narrows the flags.
        /// </summary>
        private MailHashFlags _mailHashFields = MailHashFlags.All;

        public HashAlgorithms Algos
        {
            get { return _hash.Algos; }
            set { _hash.Algos = value; }
        }

        public MailHashFlags Flags
        {
            get { return _mailHashFields; }
            set { _mailHashFields = value; }
        }

        public string Md5Hash { get { return _hash.Md5Hash; } }
        public string Sha1Hash { get { return _hash.Sha1Hash; } }

        /// <summary>
        /// Must be 1, 2 or 3 before any hashing; the default of 0 makes GetBody throw.
        /// </summary>
        public int HashVersion { get; set; }
        public bool AnalysisPerformsEmailHashing { get; set; }

        /// <summary>
        /// Ugly but efficient way to generate a hash for the content hashes of all the attachments.
        /// </summary>
        public static string GenerateAttachmentContentHash(DpsEmail item)
        {
            // A separate provider, so computing this value does not disturb the open hash in
            // _hash.
            using (var hashUtil = new IncrementalHashProvider())
            {
                // Only MD5 is needed because only Md5Hash is returned.
                hashUtil.Algos = HashAlgorithms.Md5;
                hashUtil.StartHash();
                // The attachment MD5 strings are concatenated in list order; the same hashes in a
                // different order give a different result.
                foreach (var hashValue in item.AttachmentMd5Hashes)
                {
                    hashUtil.AddString(hashValue);
                }
                hashUtil.FinalizeHash();
                return hashUtil.Md5Hash ?? string.Empty;
            }
        }

        /// <summary>
        /// The order of the calls below is part of the hash; moving, adding or removing a line
        /// changes the value for every email.
        /// </summary>
        public void HashEmail(DpsEmail item)
        {
            _hash.StartHash();
            AppendHashValue(MailHashFlags.Bcc, item.Bcc.ToString().ToLower());
            AppendHashValue(MailHashFlags.Body, GetBody(item));
            AppendHashValue(MailHashFlags.Cc, item.Cc.ToString().ToLower());
            AppendHashValue(MailHashFlags.From, item.From.ToString().ToLower());
            AppendHashValue(MailHashFlags.IntMsgId, item.IntMsgId.ToLower());
            AppendHashValue(MailHashFlags.Subject, item.Subject.ToLower());
            AppendHashValue(MailHashFlags.To, item.To.ToString().ToLower());
            AppendHashValue(MailHashFlags.AttNames, item.DisplayAttachments.ToLower());
            // The attachment digest stands in for the attachment bytes, so the content is included
            // without being re-read.
            AppendHashValue(MailHashFlags.AttContent, GenerateAttachmentContentHash(item).ToLower());
            AppendHashValue(MailHashFlags.IsPrivate, item.IsPrivate.ToString().ToLower());

            //Appointment Data
            AppendHashValue(MailHashFlags.IsAllDayEvent, item.AppointmentData.IsAllDayEvent.ToString().ToLower());
            AppendHashValue(MailHashFlags.IsRecurring, item.AppointmentData.IsRecurring.ToString().ToLower());
            AppendHashValue(MailHashFlags.RecurrencePattern, item.AppointmentData.RecurrencePattern.ToLower());
            AppendHashValue(MailHashFlags.Organizer, item.AppointmentData.Organizer.ToString().ToLower());
            AppendHashValue(MailHashFlags.Required, item.AppointmentData.Required.ToString().ToLower());
            AppendHashValue(MailHashFlags.Optional, item.AppointmentData.Optional.ToString().ToLower());
            AppendHashValue(MailHashFlags.Location, item.AppointmentData.Location.ToLower());
            AppendHashValue(MailHashFlags.MeetingStatus, item.AppointmentData.MeetingStatus.ToLower());

            //Journal Data
            AppendHashValue(MailHashFlags.Label, item.Label.ToString());
            AppendHashValue(MailHashFlags.JournalType, item.JournalData.JournalType.ToLower());
            AppendHashValue(MailHashFlags.JournalTypeDescription, item.JournalData.JournalTypeDescription.ToLower());

            //Task
            AppendHashValue(MailHashFlags.IsTeamTask, item.TaskData.IsTeamTask.ToString().ToLower());
            AppendHashValue(MailHashFlags.IsCompleted, item.TaskData.IsTaskCompleted.ToString().ToLower());
            AppendHashValue(MailHashFlags.TaskDelegator, item.TaskData.Delegator.ToLower());
            AppendHashValue(MailHashFlags.TaskOwner, item.TaskData.Owner.ToLower());
            AppendHashValue(MailHashFlags.TaskStatus, item.TaskData.Status.ToLower());

            //Contact Data
            AppendHashValue(MailHashFlags.DisplayName, item.ContactData.DisplayName.ToLower());
            AppendHashValue(MailHashFlags.BusinessAdress, item.ContactData.BusinessAddress.ToLower());
            AppendHashValue(MailHashFlags.BusinessPhone, item.ContactData.BusinessPhone.ToLower());
            AppendHashValue(MailHashFlags.BusinessPhone2, item.ContactData.BusinessPhone2.ToLower());
            AppendHashValue(MailHashFlags.HomeAddress, item.ContactData.HomeAddress.ToLower());
            AppendHashValue(MailHashFlags.CellularPhone, item.ContactData.CellularPhone.ToLower());
            AppendHashValue(MailHashFlags.GovernmentId, item.ContactData.GovernmentId.ToLower());
            AppendHashValue(MailHashFlags.CustomerId, item.ContactData.CustomerId.ToLower());
            AppendHashValue(MailHashFlags.DeparmentName, item.ContactData.DepartmentName.ToLower());
            AppendHashValue(MailHashFlags.ManagerName, item.ContactData.ManagerName.ToLower());
            AppendHashValue(MailHashFlags.ContactEmailAddress, item.ContactData.ContactEmail.ToLower());
            AppendHashValue(MailHashFlags.ContactEmailAddress2, item.ContactData.ContactEmail2.ToLower());
            AppendHashValue(MailHashFlags.Company, item.ContactData.Company.ToLower());

            _hash.FinalizeHash();
        }
        /// <summary>
        /// Hashes only the normalised body and ignores Flags.
        /// </summary>
        public void HashEmailContent(DpsEmail item)
        {
            _hash.StartHash();
            _hash.AddString(GetBody(item));
            _hash.FinalizeHash();
        }
        /// <summary>
        /// Clears the stored results; the next StartHash/FinalizeHash pair computes fresh values.
        /// </summary>
        public void Reset()
        {
            _hash.Md5Hash = string.Empty;
            _hash.Sha1Hash = string.Empty;
        }

        private void AppendHashValue(MailHashFlags fieldFlag, string value)
        {
            // Every bit of fieldFlag must be set in Flags; for example, with Flags = From |
            // Subject a call for To adds nothing.
            if ((_mailHashFields & fieldFlag) == fieldFlag)
            {
                _hash.AddString(value);
            }
        }

        /// <summary>
        /// Version 1 only lower-cases, version 3 also collapses whitespace, and version 2 does the
        /// same as version 3 when AnalysisPerformsEmailHashing is set and otherwise uses the raw
        /// content.
        /// </summary>
        private string GetBody(DpsDocument item)
        {
            switch (HashVersion)
            {
                case 1:
                    return item.Content.ToLower();
                case 2:
                    return AnalysisPerformsEmailHashing ? item.Content.ToLower().ConsolidateWhitespace() : item.Content;
                case 3:
                    return item.Content.ToLower().ConsolidateWhitespace();
                default:
                    // Fails fast so an unset or unknown version is never hashed with a guessed
                    // normalisation.
                    throw new Exception($"Unknown EmailHashVersion found in DefaultMailHashProvider [{HashVersion}]");
            }
        }
    }
}
