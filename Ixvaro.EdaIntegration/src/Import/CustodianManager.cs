/*
 * Exposes the case's custodians through the integration API: lookups, creation, rename, deletion
 * and a change check. Each method reads from or writes to the case's custodian model and wraps
 * engine records in Custodian objects. Name format rules come from Custodian.ValidateName, and the
 * private ValidateCustodian adds a check against names already in the case. Deletes and index
 * rebuilds are not done here but queued through DeleteManager and IndexManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;

using EdaIntegrationContract;
using EdaIntegrationContract.Import;

using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;

namespace Ixvaro.EdaIntegration.Import
{
    public class CustodianManager : ICustodianManager
    {
        private readonly IEdaCase EdaCase;
        private readonly TimeStampRepository _timeStampRepository;
        private readonly IXVARO.Eda.Models.CaseModels.Operations.ICustodianModel CustodianModel;

        internal CustodianManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            CustodianModel = EdaCase.CustodianModel;
            // Created once per manager and used by RefreshNeeded.
            _timeStampRepository = new TimeStampRepository(EdaCase);
        }

        public IEnumerable<ICustodian> All()
        {
            IEnumerable<IXVARO.EdaData.Custodian> custodians = CustodianModel.GetAllCustodians();
            // Select is lazy, so the wrappers are created only as the caller enumerates.
            return custodians.Select(x => new Custodian(x));
        }

        public ICustodian ById(int id)
        {
            IXVARO.EdaData.Custodian custodian = CustodianModel.GetCustodianById(id);

            return custodian is null
                ? throw new EdaApiException($"A custodian with the specified Id does not exist - {id}")
                : new Custodian(custodian);
        }

        public IEnumerable<ICustodian> ByImportSet(int importSetId)
        {
            IEnumerable<IXVARO.EdaData.Custodian> custodians = CustodianModel.GetCustodiansForImportSession(importSetId);
            return custodians.Select(x => new Custodian(x));
        }

        public ICustodian ByName(string custodianName)
        {
            // The name is format-checked first, so a malformed name throws the ValidateName error
            // rather than the not-found one.
            var name = Custodian.ValidateName(custodianName);

            var custodian = CustodianModel.GetCustodianByName(name);

            return custodian is null
                ? throw new EdaApiException($"A custodian with the specified Name does not exist - {name}")
                : new Custodian(custodian);
        }

        // This function will do the basic work, but the Imports will require the ImportSessionId
        // so that they properly assign the custodian to the right import.
        public ICustodian Create(string custodianName)
        {
            // The name is checked twice: for format here, then again with a duplicate-name lookup
            // inside ValidateCustodian before the insert.
            var custodian = IXVARO.EdaData.Custodian.NewCustodian(Custodian.ValidateName(custodianName));

            var imprtSetCstdn = new Custodian(custodian);
            ValidateCustodian(imprtSetCstdn);

            custodian = CustodianModel.InsertCustodianIfNotExists(custodian);

            return new Custodian(custodian);
        }
        public void Delete(List<int> custodianIdsToDelete)
        {
            // A null or empty list returns without creating a DeleteManager.
            if (custodianIdsToDelete.IsNullOrEmpty())
            {
                return;
            }

            var deleteManager = new DeleteManager(EdaCase);
            deleteManager.QueueCustodiansForDelete(custodianIdsToDelete);
        }

        public bool RefreshNeeded(ref DateTime previousTimestamp)
        {
            // Example: previousTimestamp 10:00 and a stored 10:05 return true and move
            // previousTimestamp to 10:05; a later call passing 10:05 returns false until the
            // stored value grows again.
            var lastUpdated = _timeStampRepository.GetTimeStamp(TimeStampRepository.TimeStampKeys.Custodians_LastUpdated);

            if (lastUpdated > previousTimestamp)
            {
                previousTimestamp = lastUpdated;
                return true;
            }

            return false;
        }

        public void Update(ICustodian custodian)
        {
            // The record is read before validation so an unknown Id gives the not-found error, and
            // this record, read before the rename, is the one queued for the index rebuild.
            IXVARO.EdaData.Custodian cstdn = CustodianModel.GetCustodianById(custodian.Id);

            if (cstdn is null)
            {
                throw new EdaApiException($"A custodian with the specified Id does not exist - {custodian.Id}");
            }

            // Passing the custodian's own Id means keeping its current name passes, while taking
            // another custodian's name throws.
            ValidateCustodian(custodian);

            EdaCase.CustodianModel.RenameCustodian(custodian.Id, custodian.Name);
            var indexMgr = new IndexManager(EdaCase);
            indexMgr.QueueIndexRebuild(cstdn);
        }

        internal void ValidateCustodian(ICustodian custodian)
        {
            ValidateCustodian(custodian.Name, custodian.Id);
        }

        public void ValidateCustodianName(string custodianName)
        {
            // No Id is passed, so any existing custodian with this name counts as a clash.
            ValidateCustodian(custodianName);
        }

        private void ValidateCustodian(string custodianName, int existingCustodianId = -1)
        {
            var cstdnName = Custodian.ValidateName(custodianName);

            var existingCustodian = EdaCase.CustodianModel.GetCustodianByName(cstdnName);

            if (existingCustodian is null)
            {
                return;
            }

            // An Id of zero or below means a new custodian, so any match is a clash. A positive Id
            // clashes only when the match is another custodian: renaming custodian 5 to a name
            // held by custodian 8 throws, while a name held by 5 itself passes.
            if (existingCustodianId <= 0)
            {
                throw new EdaApiException($@"A custodian named [{cstdnName}] already exists. Please choose a new name for this custodian.");
            }
            else if (existingCustodianId > 0 && existingCustodian.Id != existingCustodianId)
            {
                throw new EdaApiException($@"A custodian named [{cstdnName}] already exists. Please choose a new name for this custodian.");
            }
        }
    }
}
