/*
 * Turns communication records into content fingerprints and thread identifiers. HashRecord
 * validates a record and joins its normalized participants, subject, text, call duration,
 * attachments and timestamp into one string, which is hashed with MD5 and SHA-1. The same
 * normalized subject and participants also feed the daily and master thread ids, so records with
 * equal subject or participants share ids. HashRecords and HashRecordsParallel apply HashRecord
 * lazily over a sequence. Any exception while hashing a record becomes an unsuccessful result
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using VELMELIA.Logging;

namespace PriviDor.HashingAPI
{
    /// <summary>
    /// Invalid is the enum's default value, so a record whose Type was never set fails validation;
    /// Call suppresses the daily thread id, and Group lets a non-empty subject replace participants
    /// in both thread ids.
    /// </summary>
    public enum RecordType
    {
        Invalid = 0,
        Call = 1,
        Chat = 2,
        Mms = 3,
        Sms = 4,
        Group = 5,
        Social = 6,
        Email = 7,
        Task = 8,
        Journal = 9,
        Calendar = 10,
        Unknown = 11
    }

    /// <summary>
    /// DateTime left at its default, DateTime.MinValue, is treated as not provided: it is left out
    /// of the content hash and suppresses the daily thread id.
    /// </summary>
    public class Record
    {
        public string Id { get; set; } = string.Empty;
        public RecordType Type { get; set; }
        public string Sender { get; set; } = string.Empty;
        public ICollection<string> Recipients { get; set; } = new List<string>();
        public string Subject { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public ICollection<string> Attachments { get; set; } = new List<string>();
        public string CallDuration { get; set; } = string.Empty;
        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// On failure only Id, Success and Message are filled and the hashes stay empty; a thread id
    /// that was not generated is an empty string even on success.
    /// </summary>
    public class HashingResult
    {
        public bool Success { get; set; }
        public string Id { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string Md5Hash { get; set; } = string.Empty;
        public string Sha1Hash { get; set; } = string.Empty;
        public string DailyThreadId { get; set; } = string.Empty;
        public string MasterThreadId { get; set; } = string.Empty;
    }

    public static class Hasher
    {
        private enum HashType { Md5, Sha1 }
        private static readonly DateTimeOffset UnixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public static IEnumerable<HashingResult> HashRecordsParallel(IEnumerable<Record> records, int degreeOfParallelism = 4)
        {
            // AsOrdered keeps results in input order despite parallel work; nothing runs until the
            // result is enumerated, and PLINQ rejects a degree below 1.
            return records.AsParallel().AsOrdered()
                .WithDegreeOfParallelism(degreeOfParallelism)
                .Select(HashRecord);
        }

        public static IEnumerable<HashingResult> HashRecords(IEnumerable<Record> records)
        {
            // Deferred like any LINQ Select: each record is hashed only as the result is
            // enumerated.
            return records.Select(HashRecord);
        }

        public static HashingResult HashRecord(Record record)
        {
            try
            {
                // Throws for a missing Id or an Invalid type; the catch below turns that into a
                // failed result.
                var (generateDailyThreadId, generateMasterThreadId, note) = ValidateRecord(record);

                var buffer = new List<string>();

                // Participants are joined with no separator, e.g. sender "bob" and recipients
                // "alice", "bob" give "alicebob".
                var participants = string.Concat(NormalizeParticipants(record.Sender, record.Recipients));
                if (participants.Length > 0)
                    buffer.Add(participants);

                var subject = NormalizeText(record.Subject);
                if (subject.Length > 0)
                    buffer.Add(subject);

                var text = NormalizeText(record.Text);
                if (text.Length > 0)
                    buffer.Add(text);

                if (!string.IsNullOrEmpty(record.CallDuration))
                    buffer.Add(record.CallDuration);

                // Attachments are joined in their collection order, unlike participants, which are
                // sorted.
                if (record.Attachments != null && record.Attachments.Count > 0)
                    buffer.Add(string.Concat(record.Attachments));

                var dateTime = NormalizeDateTime(record.DateTime);
                if (dateTime.Length > 0)
                    buffer.Add(dateTime);

                // Empty pieces were skipped above, and the rest are joined with no delimiter.
                var hashString = string.Concat(buffer);

                var md5Hash = ComputeHash(hashString, HashType.Md5);
                var sha1Hash = ComputeHash(hashString, HashType.Sha1);

                var dailyThreadId = string.Empty;
                // Uses the trimmed subject and the joined participants string, so these ids match
                // the values that went into the content hash.
                if (generateDailyThreadId)
                    dailyThreadId = HashDailyThreadId(record.Type, subject, participants, record.DateTime);

                var masterThreadId = string.Empty;
                if (generateMasterThreadId)
                    masterThreadId = HashMasterThreadId(record.Type, subject, participants);

                Log.Debug("Record Id: {0}\nHash String: {1}\nMd5Hash: {2}\nDailyThreadId: {3}\nMasterThreadId: {4}",
                    record.Id, hashString, md5Hash, dailyThreadId, masterThreadId);

                return new HashingResult
                {
                    Id = record.Id,
                    Success = true,
                    Message = note,
                    Md5Hash = md5Hash,
                    Sha1Hash = sha1Hash,
                    DailyThreadId = dailyThreadId,
                    MasterThreadId = masterThreadId
                };
            }
            catch (Exception e)
            {
                // A null record reaches here through a NullReferenceException in ValidateRecord,
                // and the result then carries a null Id.
                Log.Error($"Error hashing record Id: {record?.Id}. {e.ToLogMessage(20)}");

                return new HashingResult
                {
                    Id = record?.Id,
                    Success = false,
                    Message = e.Message
                };
            }
        }

        private static (bool generateDailyThreadId, bool generateMasterThreadId, string note) ValidateRecord(Record record)
        {
            if (string.IsNullOrEmpty(record.Id))
                throw new Exception("Required record 'Id' is empty.");
            if (record.Type == RecordType.Invalid)
                throw new Exception("Required record 'Type' is not set to a valid value.");

            var sb = new StringBuilder();
            // Call records never get a daily thread id, whatever else is present.
            bool generateDailyThreadId = record.Type != RecordType.Call;
            bool generateMasterThreadId = true;

            if (record.DateTime == DateTime.MinValue)
            {
                sb.AppendLine("WARNING: dateTime field is not provided. This field is required to generate daily thread id.");
                generateDailyThreadId = false;
            }

            // Thread ids need a sender, at least one recipient or a subject; this check looks at
            // the raw values before trimming.
            if (string.IsNullOrEmpty(record.Sender) && (record.Recipients?.Count ?? 0) == 0 && string.IsNullOrEmpty(record.Subject))
            {
                sb.AppendLine("WARNING: subject and participants are empty. One of these fields is required to generate daily and master thread ids.");
                generateDailyThreadId = false;
                generateMasterThreadId = false;
            }

            // The note is empty when no warning applies; each warning ends with a line break.
            return (generateDailyThreadId, generateMasterThreadId, sb.ToString());
        }

        private static List<string> NormalizeParticipants(string sender, ICollection<string> recipients)
        {
            // The set drops duplicates, and the ordinal sort below makes the result independent of
            // recipient order; comparison is case-sensitive.
            var participantsSet = new HashSet<string>();

            void AddParticipant(string p)
            {
                if (string.IsNullOrEmpty(p))
                    return;
                var n = NormalizeParticipant(p);
                if (!string.IsNullOrEmpty(n))
                    participantsSet.Add(n);
            }

            AddParticipant(sender);
            if (recipients != null)
            {
                foreach (var r in recipients)
                    AddParticipant(r);
            }

            var participants = new List<string>(participantsSet.Count);
            participants.AddRange(participantsSet);
            participants.Sort(StringComparer.Ordinal);

            return participants;
        }

        private static string NormalizeParticipant(string participant)
        {
            if (string.IsNullOrEmpty(participant))
                return string.Empty;
            // Keeps the last ten digits of an all-digit value longer than ten, e.g. "15551234567"
            // becomes "5551234567"; values containing any non-digit, such as a leading "+", are
            // kept as they are.
            if (participant.Length > 10 && participant.All(char.IsDigit))
                return participant.Substring(participant.Length - 10);
            return participant;
        }

        private static string NormalizeText(string text)
        {
            return text?.Trim() ?? string.Empty;
        }

        private static string NormalizeDateTime(DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
                return string.Empty;

            // Unspecified times are read as UTC, while Local times are converted using the
            // machine's offset, so the same wall-clock value can hash differently by Kind.
            DateTimeOffset dto = (dateTime.Kind == DateTimeKind.Unspecified)
                ? new DateTimeOffset(dateTime, TimeSpan.Zero)
                : new DateTimeOffset(dateTime);

            // Fractional milliseconds are truncated; midnight one day after the epoch, with
            // Unspecified Kind, gives "86400000", and earlier times give negative values.
            long ms = (long)(dto - UnixEpoch).TotalMilliseconds;
            return ms.ToString();
        }

        /// <summary>
        /// The input is encoded as UTF-8 and the digest is written as lowercase hex, which is 32
        /// characters for MD5 and 40 for SHA-1.
        /// </summary>
        private static string ComputeHash(string input, HashType hashType)
        {
            using HashAlgorithm hashAlgorithm = hashType switch
            {
                HashType.Md5 => MD5.Create(),
                HashType.Sha1 => SHA1.Create(),
                _ => throw new ArgumentException($"Unsupported hash type: {hashType}")
            };

            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = hashAlgorithm.ComputeHash(inputBytes);
            var hashStringBuilder = new StringBuilder(hash.Length * 2);

            foreach (var byteValue in hash)
                hashStringBuilder.Append(byteValue.ToString("x2"));

            return hashStringBuilder.ToString();
        }

        private static string HashDailyThreadId(RecordType recordType, string subject, string participants, DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
                return string.Empty;

            var buffer = new List<string>();
            // The date comes from the value's own fields with no time zone conversion, so records
            // on the same calendar day share an id.
            var date = dateTime.ToString("yyyy-MM-dd");
            buffer.Add(date);

            // A Group with a subject is keyed on that subject, so its id does not change when
            // membership changes; otherwise the participants string is used.
            if (recordType == RecordType.Group && !string.IsNullOrEmpty(subject))
                buffer.Add(subject);
            else
                buffer.Add(participants);

            return ComputeHash(string.Concat(buffer), HashType.Md5);
        }

        private static string HashMasterThreadId(RecordType recordType, string subject, string participants)
        {
            // Same choice as the daily id but without the date, so the master id stays the same
            // across days.
            string buffer = recordType == RecordType.Group && !string.IsNullOrEmpty(subject)
                ? subject : participants;
            return ComputeHash(buffer, HashType.Md5);
        }
    }
}
