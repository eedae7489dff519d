/*
 * Builds the SQL batch and parameters that update one row of [tblDoc], the row whose id was given
 * to the constructor. Query reads QueryText, passes that text by reference to the base class's
 * ParameterList to get the field parameters, and then puts the @id parameter at the front of the
 * list. QueryText pairs each quoted field name with its parameter name to form the SET clause.
 * When extended properties are affected, it also appends an "--extendedProps" line.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Fields;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.IxvaroInterop.Repositories
{
    internal class DocumentUpdateQueryBuilder : DocumentModificationQueryBuilder
    {
        private readonly int _id;

        public DocumentUpdateQueryBuilder(int id, FieldCollection fields, bool updatePages)
            : base(fields, updatePages)
        {
            this._id = id;
        }

        public Query Query
        {
            get
            {
                var query = this.QueryText;
                // @id is added here rather than by the base class because the WHERE clause written
                // in QueryText refers to it.
                var param = new SqlParameter("@id", SqlDbType.Int) {
                    Value = this._id
                };
                return new Query
                {
                    Parameters = this.ParameterList(ref query)
                        .Prepend(param)
                        .ToList(),
                    Text = query
                };
            }
        }

        protected override string QueryText
        {
            get
            {
                // Zip pairs names by position, so two fields give "f1 = p1, f2 = p2". If one
                // sequence is longer, its extra items are dropped.
                string nativeFieldUpdate = string.Join(", ",
                    this.QuotedFieldNames.Zip(
                        this.ParameterNames,
                        (f, p) => $"{f} = {p}"));

                var result = new StringBuilder();
                // When no native field changed, no UPDATE statement is written at all, so the text
                // is either empty or only the extended-properties line.
                if (!string.IsNullOrWhiteSpace(nativeFieldUpdate))
                {
                    result.Append($"UPDATE [tblDoc] SET {nativeFieldUpdate} ");
                    result.Append($"WHERE id = @id;{System.Environment.NewLine}");
                }

                if (this._affectedExtendedProperties.Any())
                {
                    result.Append("--extendedProps");
                }

                return result.ToString();
            }
        }
    }
}
