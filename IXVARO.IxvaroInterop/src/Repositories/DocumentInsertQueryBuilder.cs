/*
 * Builds the SQL script and parameters that insert one document row into tblDoc and return its new
 * ID. The Query getter reads QueryText first and then hands it to ParameterList, which can rewrite
 * the text. If no modified field supplies DocOrder, the script gives the new row the next DocOrder
 * for its path.
 */
using System.Linq;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Repositories
{
    using VELMELIA.GenUtils.Sql;

    class DocumentInsertQueryBuilder : DocumentModificationQueryBuilder
    {
        public DocumentInsertQueryBuilder(FieldCollection fields) : base(fields, true)
        {
        }

        public Query<int> Query
        {
            get
            {
                // q is passed by ref, and the initializer assigns Parameters before Text, so Text
                // receives the version with the extended-property statements spliced in.
                var q = QueryText;

                return new Query<int>
                {
                    Parameters = ParameterList(ref q),
                    Text = q
                };
            }
        }

        protected override string QueryText
        {
            get
            {
                var queryFieldNames = string.Join(", ", QuotedFieldNames);
                var queryParamNames = string.Join(", ", ParameterNames);

                // This is a substring test on the joined column list. Without DocOrder the script
                // computes it: if rows for the same @path hold DocOrder 1, 2 and 3, the new row
                // gets 4, and a path with no rows gets ISNULL(NULL, 0) + 1 = 1.
                var query = queryFieldNames.Contains("DocOrder")
                    ? $@"
                        INSERT INTO [tblDoc] ({queryFieldNames}) 
                        OUTPUT [inserted].[ID] 
                        VALUES ({queryParamNames})
                        "
                    : $@"
                        -- Calculate required DocOrder
                        DECLARE @DocOrder INT = (
                            SELECT ISNULL(MAX([DocOrder]), 0) + 1
                            FROM [tblDoc] WITH (NOLOCK)
                            WHERE [path] = @path)

                        INSERT INTO [tblDoc] ({queryFieldNames}, [DocOrder]) 
                        OUTPUT [inserted].[ID] 
                        VALUES ({queryParamNames}, @DocOrder)
                        ";
                // @id is what the extended-property insert uses for DocID. The --extendedProps
                // marker is replaced only when extended fields were modified; otherwise it stays a
                // harmless SQL comment.
                query += @"
                        -- get ID of the document just created
                        DECLARE @id INT = (SELECT SCOPE_IDENTITY())

                        --extendedProps

                        -- finally, return the ID of the document created
                        SELECT @id
                        ";
                return query;
            }
        }
    }
}
