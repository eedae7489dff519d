/*
 * Keeps a list of excluded phrases in the ExcludedContent table, using the QueryExecutor fluent
 * builder for every query. Adding reuses any row that already has the same phrase instead of
 * inserting a second one. Updating rejects a phrase that a different row already holds. Reads turn
 * each row into an item through ParseExcludedContentItem.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.NearDup;

namespace IXVARO.EdaRepository.CaseRepos.Operations;
internal sealed class ExcludedContentRepository(QueryExecutor qex) : IExcludedContentRepository
{
	private readonly QueryExecutor Qex = qex;

	/// <summary>
	/// Writes the resulting Id back into item. If the phrase already exists and item already has a
	/// nonzero Id, item keeps its own Id rather than taking the stored one.
	/// </summary>
	public void AddExcludedContent(ExcludedContentItem item)
	{
		// See if this exists first. If so, use that one instead. 
		var existingId = Qex.ReturnsScalar<int?>().WithText(@"
SELECT [Id]
FROM [dbo].[ExcludedContent]
WHERE [Phrase] = @phrase
")
			.AddStringParameter("@phrase", item.Phrase)
			.Execute();

		if (existingId is null)
		{
			// The timestamp is set on item before the insert, so the caller's object carries the
			// same value that is stored.
			item.DateModified = DateTime.Now;

			var newId = Qex.ReturnsScalar<int>().WithText(@"
INSERT INTO [dbo].[ExcludedContent]
       ([Phrase], [DateModified]) OUTPUT INSERTED.Id
VALUES (@phrase,  @dateModified)
")
				.AddStringNullableParameter("@phrase", item.Phrase)
				.AddDateTimeNullableParameter("@dateModified", item.DateModified)
				.Execute();

			item.Id = newId;
		}
		else if (item.Id == 0)
		{
			item.Id = existingId.Value;
		}
	}

	public void DeleteAllExcludedContentItems()
	{
		Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[ExcludedContent]").WithTimeout(EdaCaseRepository.LongCommandTimeout).Execute();
	}

	public void DeleteExcludedContentItem(int excludedContentId)
	{
		Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[ExcludedContent] WHERE [Id] = @ExcludedContentId").AddIntParameter("@ExcludedContentId", excludedContentId).WithTimeout(EdaCaseRepository.LongCommandTimeout).Execute();
	}

	public void DeleteExcludedContentItems(IEnumerable<int> itemsToDelete)
	{
		if (itemsToDelete.IsNullOrEmpty())
		{
			return;
		}

		// The ids go in as one list parameter that the query reads through its [Value] column, so
		// any number of ids costs a single statement.
		Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[ExcludedContent] WHERE [Id] IN (SELECT [Value] FROM @ids)").AddIntListParameter("@ids", itemsToDelete).WithTimeout(EdaCaseRepository.LongCommandTimeout).Execute();
	}

	public ICollection<ExcludedContentItem> GetAllExcludedContentItems()
	{
		return Qex.ReturnsCollection(ParseExcludedContentItem).WithText("SELECT [Id], [Phrase], [DateModified] FROM [dbo].[ExcludedContent]").Execute();
	}

	public ICollection<string> GetAllExcludedContentPhrases()
	{
		// Rows with a null Phrase are filtered out here.
		return Qex.ReturnsCollection<string>().WithText("SELECT [Phrase] FROM [dbo].[ExcludedContent] WHERE [Phrase] IS NOT NULL").Execute();
	}

	public ExcludedContentItem GetExcludedContentItem(int itemId)
	{
		return Qex.ReturnsScalar(ParseExcludedContentItem).WithText("SELECT [Id], [Phrase], [DateModified] FROM [dbo].[ExcludedContent] WHERE [Id] = @id").AddIntParameter("@id", itemId).Execute();
	}

	public void UpdateExcludedContent(int itemId, string? newPhrase)
	{
		// Only rows other than itemId are checked. For example, saving item 5 with its own
		// unchanged phrase yields 0 and proceeds.
		var exist = Qex.ReturnsScalar<int>().WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[ExcludedContent] 
    WHERE [Phrase] = @phrase AND [Id] <> @id
) THEN 1 ELSE 0 END AS [Exists]
")
			.AddStringNullableParameter("@phrase", newPhrase)
			.AddIntParameter("@id", itemId)
			.Execute();

		if (exist > 0)
		{
			throw new ArgumentException("A footer containing the same content already exists.");
		}
		// DateModified comes from the server's GETDATE() here, whereas AddExcludedContent stamps
		// it with the client's DateTime.Now.
		Qex.ReturnsNothing().WithText("UPDATE [dbo].[ExcludedContent] SET [Phrase] = @Phrase, [DateModified] = GETDATE() WHERE [Id] = @Id").AddStringNullableParameter("@Phrase", newPhrase).AddIntParameter("@Id", itemId).WithTimeout(EdaCaseRepository.LongCommandTimeout).Execute();
	}

	/// <summary>
	/// Maps columns by name, and Phrase and DateModified may come back null.
	/// </summary>
	private ExcludedContentItem ParseExcludedContentItem(DbDataReader r)
	{
		return new ExcludedContentItem
		{
			Id = r.GetInt32("Id"),
			Phrase = r.GetStringNullable("Phrase"),
			DateModified = r.GetDateTimeNullable("DateModified")
		};
	}
}
