/*
 * Stores and lists document-level field definitions in tblFields through one QueryExecutor bound
 * to the given database. Create runs an insert built by FieldInsertQueryBuilder and converts
 * database errors into this library's exceptions. GetAllFields reads the rows whose PageLevel is 0
 * and maps each one into a FieldDefinition.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Repositories
{
    public class FieldRepository : IFieldRepository
    {
        private readonly QueryExecutor Qex;

        public FieldRepository(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // The executor is built once here and reused as the starting point for each query.
            Qex = QueryStart.WithDatabase(database);
        }

        public void Create(FieldDefinition definition)
        {
            // The builder supplies both the SQL text and its parameters, so the field values are
            // sent as parameters instead of being spliced into the text.
            var query = new FieldInsertQueryBuilder(definition);

            try
            {
                Qex.ReturnsNothing()
                    .WithText(query.QueryText)
                    .AddParameters(query.QueryParameters)
                    .Execute();
            }
            catch (DbException ex)
            {
                // A duplicate-name failure is mapped to DuplicateNameException so callers can
                // handle a name clash on its own. Every other database failure is wrapped in
                // IxvaroDatabaseException.
                var interp = SqlExceptionHelper.Interpret(ex);
                if (SqlExceptionHelper.IsDuplicateError(interp))
                {
                    throw new DuplicateNameException(
                        "Error creating new field in datbase: An object with that name already exists in the database.", ex);
                }

                throw new IxvaroDatabaseException("Error creating new field in database. See InnerException for details.", ex);
            }
        }

        public IList<FieldDefinition> GetAllFields()
        {
            // Null Category or DisplayAs values become empty strings.
            static FieldDefinition ParseFieldDefinition(DbDataReader r)
            {
                // The system, locked and IsExtendedProp byte columns count as true for any nonzero
                // value, and type is read as a short and cast to FieldType.
                return new FieldDefinition(
                    name: r.GetString("name"),
                    type: (FieldType)r.GetInt16("type"),
                    length: r.GetInt16("length"),
                    system: r.GetByte("system") > 0,
                    locked: r.GetByte("locked") > 0,
                    isExtended: r.GetByte("IsExtendedProp") > 0,
                    category: r.GetString("Category", string.Empty), 
                    displayAs: r.GetString("DisplayAs", string.Empty));
            }

            return Qex
                .ReturnsCollection(ParseFieldDefinition)
                .WithText("""

                              SELECT [name], [type], [length], [system], [locked], [IsExtendedProp], [DisplayAs], [Category]
                              FROM [tblFields] 
                              WHERE [PageLevel] = 0

                          """)
                .Execute();
        }
    }
}
