/*
 * Hashes a communication item through the external Hasher and writes the results back onto the
 * item. Each method copies the item into a Record, with recipients split on semicolons, calls
 * Hasher.HashRecord, and stores the MD5, SHA-1, daily thread id and master thread id in upper
 * case. The two methods differ only in their input type and in how the sent date is taken.
 */
using System;
using PriviDor.HashingAPI;
using IXVARO.EdaData.Communication;

namespace IXVARO.Dps.Hashing
{
    public class CommunicationHashProvider : ICommunicationHashProvider
    {
        /// <summary>
        /// Throws when hashing fails; the item's hash fields are set only on success.
        /// </summary>
        public void HashDpsCommunication(DpsCommunication item)
        {
            // Split on ';' turns "a@x;b@y" into two recipients; an empty To string gives a single
            // empty entry.
            var result =
                Hasher.HashRecord(
                    new Record
                    {
                        Id = item.EntryId,
                        Type = item.CommunicationType.ToRecordType(),
                        Sender = item.From,
                        Recipients = item.To.Split(new[] { ';' }),
                        DateTime = item.DateSent,
                        Subject = item.Subject,
                        Text = item.Content,
                        Attachments = item.AttachmentHashes,
                        CallDuration = item.CallDuration
                    });

            if (!result.Success)
            {
                // The hasher's failure message becomes the exception text.
                throw new Exception(result.Message);
            }

            // Upper-casing gives the same stored text whatever case the hasher returns.
            item.Md5 = result.Md5Hash.ToUpperInvariant();
            item.Sha1 = result.Sha1Hash.ToUpperInvariant();
            item.DailyThreadId = result.DailyThreadId.ToUpperInvariant();
            item.MasterThreadId = result.MasterThreadId.ToUpperInvariant();
        }
        /// <summary>
        /// Unlike HashDpsCommunication, this accepts a missing sent date and hashes it as
        /// DateTime.MinValue.
        /// </summary>
        public void HashCommunicationItem(CommunicationHashingItem item)
        {
            var result =
                Hasher.HashRecord(
                    new Record
                    {
                        Id = item.EntryId,
                        Type = item.CommunicationType.ToRecordType(),
                        Sender = item.From,
                        Recipients = item.To.Split(new[] { ';' }),
                        DateTime = item.DateSent ?? DateTime.MinValue,
                        Subject = item.Subject,
                        Text = item.Text,
                        Attachments = item.AttachmentHashes,
                        CallDuration = item.CallDuration
                    });

            if (!result.Success)
            {
                throw new Exception(result.Message);
            }

            item.Md5Hash = result.Md5Hash.ToUpperInvariant();
            item.Sha1Hash = result.Sha1Hash.ToUpperInvariant();
            item.DailyThreadId = result.DailyThreadId.ToUpperInvariant();
            item.MasterThreadId = result.MasterThreadId.ToUpperInvariant();
        }

    }
}
