/*
 * Produces the SQL text and the parameters that register a new field definition in [tblFields].
 * For a field that is not extended, the same text also adds a matching column to [tblDoc].
 * QueryText and QueryParameters are meant to run together, since the text refers to every
 * parameter name in the list. Both read the same Definition and the same Length rule, so the
 * stored length and the column size agree.
 */
using IXVARO.IxvaroInterop.Fields;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.IxvaroInterop.Repositories
{
    public class FieldInsertQueryBuilder
    {
        private readonly FieldDefinition Definition;

        public FieldInsertQueryBuilder(FieldDefinition definition)
        {
            this.Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        public IList<DbParameter> QueryParameters
        {
            get
            {
                // References and DisplayAs are always stored empty. IsExtended is sent as 1 or 0,
                // and the field type is cast to a short.
                return new List<DbParameter>
                {
                    new SqlParameter("@name", this.Definition.Name),
                    new SqlParameter("@type", (short)this.Definition.Type),
                    new SqlParameter("@length", this.Length),
                    new SqlParameter("@isExtended", (this.Definition.IsExtended ? 1 : 0)),
                    new SqlParameter("@references", string.Empty),
                    new SqlParameter("@displayAs", string.Empty),
                    new SqlParameter("@category", this.Definition.Category),
                };
            }
        }

        public string QueryText
        {
            get
            {
                // DisplayOrder is computed inside the batch as the current highest value plus one,
                // for example 7 becomes 8. On an empty table MAX gives NULL, so the new order is
                // NULL too. SpanHeight is always 1.
                var query = new StringBuilder(@"
DECLARE @displayOrder smallint = (SELECT MAX([DisplayOrder]) + 1 FROM [tblFields])
INSERT INTO [tblFields] ([Name], [Type], [DisplayOrder], [SpanHeight], [Length], [IsExtendedProp],
                         [References], [DisplayAs], [Category])
VALUES (@name, @type, @displayOrder, 1, @length, @isExtended, @references, @displayAs, @category)");

                // Add a table field if this is not an E1 field
                if (!this.Definition.IsExtended)
                {
                    // The ALTER TABLE goes on a new line of the same batch, so the row insert and
                    // the new column are sent together.
                    query.AppendLine().Append(this.TblDocFieldCreationText);
                }

                return query.ToString();
            }
        }

        /// <summary>
        /// A Text or AnsiText field with length 0 gets 255, so a zero-length Text field gets a
        /// 255-long column. Extended fields always get 0, whatever their declared length.
        /// </summary>
        private int Length
        {
            get
            {
                var length = this.Definition.Length;
                if (length == 0)
                {
                    if (this.Definition.Type == FieldType.Text || this.Definition.Type == FieldType.AnsiText)
                    {
                        length = 255;
                    }
                }

                if (this.Definition.IsExtended)
                {
                    length = 0;
                }

                return length;
            }
        }

        /// <summary>
        /// Text, List and AnsiText types get "(Length)" appended, Memo and AnsiMemo get "(MAX)",
        /// and every other type uses the base type string alone.
        /// </summary>
        private string SqlTypeString
        {
            get
            {
                var baseSqlType = FieldSupportHelper.GetSqlTypeString(this.Definition.Type);

                switch (this.Definition.Type)
                {
                    case FieldType.Text:
                    case FieldType.List:
                    case FieldType.AnsiText:
                        return baseSqlType + "(" + this.Length + ")";
                    case FieldType.Memo:
                    case FieldType.AnsiMemo:
                        return baseSqlType + "(MAX)";
                    default:
                        break;
                }

                return baseSqlType;
            }
        }

        /// <summary>
        /// The name is wrapped in brackets, and any "]" in it is doubled so it stays inside the
        /// identifier, for example "a]b" becomes [a]]b].
        /// </summary>
        private object TblDocFieldCreationText
            => $"ALTER TABLE [tblDoc] ADD [{this.Definition.Name?.Replace("]", "]]")}] {this.SqlTypeString}";
    }
}
