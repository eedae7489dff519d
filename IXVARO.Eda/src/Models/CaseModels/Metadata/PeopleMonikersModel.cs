using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.PeopleMonikers;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// The people (monikers) named as senders and recipients of the case's emails.
    /// </summary>
    internal sealed class PeopleMonikersModel : IPeopleMonikersModel
    {
        // Where on the email a moniker was found ([InventoryItemPeopleMonikers].[MonikerSource]).
        private const int FromSource = 1, ToSource = 2, CcSource = 3, BccSource = 4;

        private readonly IPeopleMonikersRepository PeopleMonikersRepo;
        private readonly IEdaCase EdaCase;

        internal PeopleMonikersModel(IPeopleMonikersRepository peopleMonikersRepo, IEdaCase edaCase)
        {
            PeopleMonikersRepo = peopleMonikersRepo;
            EdaCase = edaCase;
        }

        public PeopleMonikerList GetMonikers(string matchName, int pageNumber = 1, int pageSize = 10)
        {
            return PeopleMonikersRepo.GetPagedMonikersList(matchName, pageNumber, pageSize);
        }

        public int TotalMonikerCount()
        {
            return PeopleMonikersRepo.TotalMonikerCount();
        }

        /// <summary>
        /// Reads the emails added since the last run (the case cache keeps the last inventory id
        /// done), adds every new sender and recipient name as a moniker and links each email to
        /// its monikers.
        /// </summary>
        public void UpdatePeopleMonikers()
        {
            ICollection<EmailRecipientsInfo> batch;
            while ((batch = EdaCase.EmailModel.GetEmailRecipients()).Count > 0)
            {
                var found = batch.SelectMany(e =>
                        Monikers(e.From).Select(m => (e.InventoryItemId, Moniker: m, Source: FromSource))
                        .Concat(Monikers(e.To).Select(m => (e.InventoryItemId, Moniker: m, Source: ToSource)))
                        .Concat(Monikers(e.CC).Select(m => (e.InventoryItemId, Moniker: m, Source: CcSource)))
                        .Concat(Monikers(e.BCC).Select(m => (e.InventoryItemId, Moniker: m, Source: BccSource))))
                    .ToList();

                var names = found.Select(f => f.Moniker).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (names.Count > 0)
                {
                    var known = PeopleMonikersRepo.GetPeopleMonikers(names).Select(p => p.Moniker);
                    var newNames = names.Except(known, StringComparer.OrdinalIgnoreCase).ToList();
                    if (newNames.Count > 0)
                        PeopleMonikersRepo.AddMonikers(newNames);

                    var ids = PeopleMonikersRepo.GetPeopleMonikers(names)
                        .GroupBy(p => p.Moniker, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.First().ID, StringComparer.OrdinalIgnoreCase);
                    var links = found
                        .Where(f => ids.ContainsKey(f.Moniker))
                        .Select(f => new InventoryItemPeopleMoniker { InventoryItemID = f.InventoryItemId, PeopleMonikerID = ids[f.Moniker], MonikerSource = f.Source })
                        .ToList();
                    if (links.Count > 0)
                        PeopleMonikersRepo.AddInventoryItemPeopleMonikers(links);
                }

                EdaCase.Cache.SetValue(EmailRecipientsInfo.LastInventoryConversantCacheKey, batch.Max(e => e.InventoryItemId));
            }
        }

        /// <summary>
        /// The people in an address list ("Name &lt;address&gt;; other@host"): the display name
        /// where one is given, else the address.
        /// </summary>
        internal static IEnumerable<string> Monikers(string addressList)
        {
            if (string.IsNullOrWhiteSpace(addressList))
                yield break;
            foreach (var entry in addressList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var text = entry.Trim();
                var bracket = text.IndexOf('<');
                var name = (bracket > 0 ? text.Substring(0, bracket) : text).Trim().Trim('"', '\'').Trim();
                if (name.Length == 0 && bracket >= 0)
                    name = text.Substring(bracket).Trim('<', '>', ' ');
                if (name.Length > 0)
                    yield return name;
            }
        }
    }
}
