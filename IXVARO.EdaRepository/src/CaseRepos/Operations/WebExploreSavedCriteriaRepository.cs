/*
 * Saves named explore criteria for each user in WebExploreSavedCriteria. A user and name pair
 * finds the row to add, fetch or delete, while updates find the row by its Id. The search term,
 * criteria JSON and start and end dates are all stored as nullable strings, and LastSaved gets the
 * local time on every write. Count and delete-all act on every user's rows at once.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using VELMELIA.GenUtils.Sql;
    using IXVARO.EdaData.WebExplore;

    internal sealed class WebExploreSavedCriteriaRepository : IWebExploreSavedCriteriaRepository
    {
        private readonly QueryExecutor Qex;

        // Constructor
        internal WebExploreSavedCriteriaRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public void AddExploreSavedSearch(Guid userId, string name, WebExploreSavedCriteria newCriteria)
        {
            // This insert does not check for an existing row with the same user and name. The four
            // text criteria use the nullable string parameter, which matches the nullable columns
            // that ParseWebExploreSavedCriteria reads back. DateTime.Now records local time,
            // unlike the UTC times used for search groups.
            Qex.ReturnsNothing()
                .WithText(@"
INSERT INTO [dbo].[WebExploreSavedCriteria]
       ([UserId], [Name], [IncludeItemsWithoutDates], [SearchTerm], [SelectedCriteriaJSON], [StartDate], [EndDate], [LastSaved])
VALUES (@userId,  @name,  @includeItemsWithoutDates,  @searchTerm,  @selectedCriteriaJSON,  @startDate,  @endDate,  @lastSaved)
")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@name", name)
                .AddBoolParameter("@includeItemsWithoutDates", newCriteria.IncludeItemsWithoutDates)
                .AddStringNullableParameter("@searchTerm", newCriteria.SearchTerm)
                .AddStringNullableParameter("@selectedCriteriaJSON", newCriteria.SelectedCriteriaJSON)
                .AddStringNullableParameter("@startDate", newCriteria.StartDate)
                .AddStringNullableParameter("@endDate", newCriteria.EndDate)
                .AddDateTimeParameter("@lastSaved", DateTime.Now)
                .Execute();
        }

        public void DeleteAllSearches()
        {
            // There is no WHERE clause, so the whole table is emptied.
            Qex.ReturnsNothing()
                .WithText(@"DELETE FROM [dbo].[WebExploreSavedCriteria]")
                .Execute();

        }

        public void DeleteExploreSavedSearch(Guid userId, string name)
        {
            Qex.ReturnsNothing()
                .WithText(@"DELETE FROM [dbo].[WebExploreSavedCriteria] WHERE [UserId] = @userId AND [Name] = @name")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@name", name)
                .Execute();
        }

        public int GetCountOfSavedSearches()
        {
            // COUNT(*) counts the whole table, not the rows of one user.
            return Qex.ReturnsScalar<int>()
                .WithText(@"SELECT COUNT(*) FROM [dbo].[WebExploreSavedCriteria]")
                .Execute();
        }

        public WebExploreSavedCriteria GetExploreSavedSearch(Guid userId, string name)
        {
            // The lookup needs both the user and the exact name, so names saved by other users are
            // not found.
            var result = Qex.ReturnsScalar(ParseWebExploreSavedCriteria)
                .WithText(@"
SELECT [Id], [UserId], [Name], [IncludeItemsWithoutDates], [SearchTerm], [SelectedCriteriaJSON], [StartDate], [EndDate], [LastSaved]
FROM [dbo].[WebExploreSavedCriteria]
WHERE [UserId] = @userId AND [Name] = @name
")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@name", name)
                .Execute();

            return result;
        }
        public ICollection<string> GetExploreSavedSearchNames(Guid userId)
        {
            // The query has no ORDER BY, so names come back in no set order.
            var results = Qex.ReturnsCollection<string>()
                .WithText(@"SELECT [Name] FROM [dbo].[WebExploreSavedCriteria] WHERE [UserId] = @userId")
                .AddGuidParameter("@userId", userId)
                .Execute();
            return results;
        }

        public void UpdateExploreSavedSearch(int itemId, WebExploreSavedCriteria updatedCriteria)
        {
            // UserId and Name are kept as stored, and only the criteria columns and LastSaved are
            // overwritten. An Id with no matching row updates nothing.
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[WebExploreSavedCriteria] 
SET [IncludeItemsWithoutDates] =  @includeItemsWithoutDates, [SearchTerm] = @searchTerm, [SelectedCriteriaJSON] = @selectedCriteriaJSON, [StartDate] = @startDate, [EndDate] = @endDate, [LastSaved] = @lastSaved 
WHERE [Id] = @id
")
                // UPDATE "WHERE []"
                .AddIntParameter("@id", itemId)
                // UPDATE SET []
                .AddBoolParameter("@includeItemsWithoutDates", updatedCriteria.IncludeItemsWithoutDates)
                .AddStringNullableParameter("@searchTerm", updatedCriteria.SearchTerm)
                .AddStringNullableParameter("@selectedCriteriaJSON", updatedCriteria.SelectedCriteriaJSON)
                .AddStringNullableParameter("@startDate", updatedCriteria.StartDate)
                .AddStringNullableParameter("@endDate", updatedCriteria.EndDate)
                .AddDateTimeParameter("@lastSaved", DateTime.Now)
                .Execute();
        }

        private static WebExploreSavedCriteria ParseWebExploreSavedCriteria(DbDataReader r)
        {
            // LastSaved is read as a non-nullable date because every write here sets it. The other
            // text columns may be NULL and are read with the nullable getters.
            return new WebExploreSavedCriteria()
            {
                Id = r.GetInt32("Id"),
                UserId = r.GetGuid("UserId"),
                Name = r.GetString("Name"),
                IncludeItemsWithoutDates = r.GetBoolean("IncludeItemsWithoutDates"),
                SearchTerm = r.GetStringNullable("SearchTerm"),
                SelectedCriteriaJSON = r.GetStringNullable("SelectedCriteriaJSON"),
                StartDate = r.GetStringNullable("StartDate"),
                EndDate = r.GetStringNullable("EndDate"),
                LastSaved = r.GetDateTime("LastSaved"),
            };
        }
    }
}
