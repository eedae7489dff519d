/*
 * Shared base for builders that turn the modified fields of a FieldCollection into SQL parameters
 * and script fragments. The constructor takes every modified IFieldsTableField and splits it into
 * tblDoc columns and extended properties held as name-to-string pairs. It can also put a PgCount
 * column of 0 first. A subclass writes its QueryText from QuotedFieldNames and ParameterNames,
 * which list the same columns in the same order. It then calls ParameterList, which adds the
 * parameters and swaps the --extendedProps marker for statements that stage the extended
 * properties in a table variable and copy them into tblExtendedProps for @id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using VELMELIA.GenUtils.Extensions;
using IXVARO.IxvaroInterop.Fields;
using Microsoft.Data.SqlClient;

namespace IXVARO.IxvaroInterop.Repositories
{
    abstract class DocumentModificationQueryBuilder
    {
        #region QueryElement
        /// <summary>
        /// Pairs a tblDoc column name with its SqlParameter; the value is set on the parameter when
        /// the element is built.
        /// </summary>
        private class QueryElement
        {
            private readonly string _name;
            private readonly SqlParameter _parameter;

            public QueryElement(string name, SqlParameter parameter, object value)
            {
                _name = name;
                _parameter = parameter;
                _parameter.Value = value;
            }

            public string Name
            {
                get { return _name; }
            }

            public SqlParameter Parameter
            {
                get { return _parameter; }
            }
        }

        #endregion

        /// <summary>
        /// Prepended when updatePages is true; this single static element, with value 0, is used by
        /// every builder.
        /// </summary>
        private static readonly QueryElement[] PgCountField =
        {
            new QueryElement("PgCount", new SqlParameter("@pgCount", System.Data.SqlDbType.Int), 0),
        };

        private readonly List<QueryElement> _affectedTblDocFields;
        protected readonly IDictionary<string, string> _affectedExtendedProperties;

        private readonly string _tableVariableSql;
        private readonly string _insertTableVariableSql;
        private readonly string _extPropInsertToIxvaroSql;

        protected abstract string QueryText { get; }

        protected DocumentModificationQueryBuilder(FieldCollection fields, bool updatePages)
        {
            // PgCount goes first, so it leads both the column list and the parameter list.
            _affectedTblDocFields = updatePages
                ? PgCountField.Concat(GetAffectedTblDocFields(fields)).ToList()
                : GetAffectedTblDocFields(fields).ToList();
            _affectedExtendedProperties = GetAffectedExtendedFields(fields).ToDictionary();

            _tableVariableSql =
                @"DECLARE @ExtProps TABLE
            (
                RowID		 INT NOT NULL IDENTITY(1,1) PRIMARY KEY,
                FieldName    NVARCHAR(64),
	            FieldValue	 NVARCHAR(MAX)
            );";

            _insertTableVariableSql =
                "INSERT INTO @ExtProps (FieldName,FieldValue) VALUES ({0},{1})";

            // Rows are joined to tblFields by name, so a property with no matching field is
            // dropped. Value keeps the first 450 characters and MemoValue gets the full text only
            // when it is longer; a 600-character value stores 450 and 600 characters.
            _extPropInsertToIxvaroSql = @"INSERT INTO tblExtendedProps (DocID, FieldID, Value, MemoValue)
              SELECT @id, f.ID, left(i.FieldValue, 450), CASE WHEN len(i.FieldValue)>450 THEN i.FieldValue ELSE null END
              FROM tblFields f JOIN @ExtProps i ON i.FieldName = f.Name";
        }

        /// <summary>
        /// Returns the tblDoc parameters in column order, followed by one name/value pair per
        /// extended property. queryText must contain the --extendedProps marker for those pairs to
        /// be used.
        /// </summary>
        protected IList<DbParameter> ParameterList(ref string queryText)
        {
            var dbParams = _affectedTblDocFields.Select(x => (DbParameter)x.Parameter).ToList();
            if (_affectedExtendedProperties.Any())
            {
                var extPropSqlParams = BuildExtendedPropInsertScript(ref queryText);
                dbParams.AddRange(extPropSqlParams);
            }

            return dbParams;
        }

        protected IEnumerable<string> ParameterNames
        {
            get { return _affectedTblDocFields.Select(x => x.Parameter.ParameterName); }
        }

        protected IEnumerable<string> QuotedFieldNames
        {
            get { return _affectedTblDocFields.Select(x => $"[{x.Name}]"); }
        }

        private List<SqlParameter> BuildExtendedPropInsertScript(ref string queryText)
        {
            var sb = new StringBuilder();
            var extPropSqlParams = new List<SqlParameter>();

            var i = 0;
            string extName;
            string extValue;
            foreach (var kvp in _affectedExtendedProperties)
            {
                extName = FormattedParamName("@extName", i);
                extValue = FormattedParamName("@extValue", i);

                sb.AppendLine(string.Format(_insertTableVariableSql, extName, extValue));
                extPropSqlParams.Add(GenerateParams(extName, kvp.Key));
                extPropSqlParams.Add(GenerateParams(extValue, kvp.Value));
                i++;
            }

            // Replace rewrites every occurrence of the marker; if there is none, the text is left
            // unchanged while the parameters are still returned.
            queryText = queryText.Replace("--extendedProps", "--insert ext props" + Environment.NewLine
                                                             + _tableVariableSql + Environment.NewLine +
                                                             sb +
                                                             Environment.NewLine + _extPropInsertToIxvaroSql);
            return extPropSqlParams;
        }

        private SqlParameter GenerateParams(string paramName, object value)
        {
            return new SqlParameter(paramName, value);
        }

        private string FormattedParamName(string paramName, int i)
        {
            return paramName + i;
        }

        private static string BuildParameterName(string name)
        {
            // Keeps only letters and digits and prefixes '@', so "Doc Name" becomes "@DocName".
            return new string(name.Where(char.IsLetterOrDigit).Prepend('@').ToArray());
        }

        private static QueryElement BuildQueryElement(IFieldsTableField arg)
        {
            // A null field value is sent as DBNull.Value so the column receives SQL NULL.
            return new QueryElement(arg.Name, BuildSqlParameter(arg.Definition), arg.Value == null ? DBNull.Value : arg.Value);
        }

        private static SqlParameter BuildSqlParameter(FieldDefinition definition)
        {
            // Type and size come from the definition, and the parameter name comes from
            // definition.Name rather than from the column name.
            return new SqlParameter(BuildParameterName(definition.Name), definition.Type.GetSqlDbType(), definition.Length);
        }

        private static IEnumerable<IFieldsTableField> GetAffectedFields(FieldCollection fields)
        {
            // Keeps only concrete fields that implement IFieldsTableField and report IsModified.
            return from i in fields.ConcreteFields.Select(x => new { f = x, fit = x as IFieldsTableField }).Where(a => a.fit != null && a.fit.IsModified)
                   select i.fit;
        }

        private static IEnumerable<QueryElement> GetAffectedTblDocFields(FieldCollection fields)
        {
            return GetAffectedFields(fields).Where(x => !x.IsExtended()).Select(BuildQueryElement);
        }

        private static IEnumerable<Tuple<string, string>> GetAffectedExtendedFields(FieldCollection fields)
        {
            // Values are cast to string, so an extended field must hold a string or null.
            return GetAffectedFields(fields).Where(x => x.IsExtended()).Select(x => Tuple.Create(x.Name, (string)x.Value));
        }
    }
}
