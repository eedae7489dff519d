using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.ImportSets;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.CaseRepos.Operations;
using IXVARO.EdaRepository.Management;
using Moq;
using Xunit;

namespace IXVARO.Eda.Tests
{
    /// <summary>
    /// Case and management models run over mocked repositories, so no SQL Server is needed.
    /// </summary>
    public class CaseModelTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "eda-models-" + Guid.NewGuid().ToString("N"));

        public CaseModelTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void A_new_custodian_never_takes_the_id_of_one_still_in_the_import_set()
        {
            var sessions = new Mock<IImportSessionModel>();
            sessions.Setup(s => s.ValidateSessionName(It.IsAny<string>())).Returns(true);
            var edaCase = new Mock<IEdaCase>();
            edaCase.Setup(c => c.ImportSessionsModel).Returns(sessions.Object);
            edaCase.Setup(c => c.CustodianModel).Returns(new Mock<ICustodianModel>().Object);
            var builder = new ImportSetBuilder(edaCase.Object);

            var ann = builder.CreateCustodian("Ann");
            var bob = builder.CreateCustodian("Bob");
            builder.RemoveCustodian(ann);
            var cat = builder.CreateCustodian("Cat");

            Assert.NotEqual(bob.Id, cat.Id);
            Assert.True(cat.Id < 0);
        }

        [Fact]
        public void Exceptions_csv_doubles_the_quotes_inside_a_text_field()
        {
            var model = new ExceptionsModel(new Mock<IExceptionItemRepository>().Object, new Mock<IEdaCase>().Object);
            var file = Path.Combine(_dir, "exceptions.csv");
            var item = new ExceptionItem { Activity = Activities.Inventory, FileRef = "a.txt", Message = "Bad \"x\" value", Detail = "d" };

            model.SaveExceptionsToFile(file, new[] { item });

            Assert.EndsWith(",\"a.txt\",\"Bad \"\"x\"\" value\",\"d\"", File.ReadAllLines(file)[1]);
        }

        [Fact]
        public void A_case_name_or_uuid_with_no_listing_gives_no_listing()
        {
            var repo = new Mock<IEdaCaseListingRepository>();
            repo.Setup(r => r.GetNonTiIxvaroCases()).Returns(new List<string>());
            var model = new EdaCaseListingModel(new Mock<IEdaEnvironment>().Object, repo.Object);

            Assert.Null(model.GetCaseListingWithoutNonTICasesByName("none"));
            Assert.Null(model.GetCaseListingWithoutNonTICasesByUuid("none"));
            Assert.Null(model.GetCaseListingNonTICasesOnlyByName("none"));
            Assert.Null(model.GetCaseListingNonTICasesOnlyByUuid("none"));
            Assert.Null(model.GetCaseStatistics("none"));
        }
    }
}
