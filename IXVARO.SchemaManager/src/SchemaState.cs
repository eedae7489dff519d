/*
 * Database states, as classified for example by CaseSchemaManager from probe tables and versions.
 */
namespace IXVARO.SchemaManager
{
    internal enum SchemaState
    {
        Missing,

        Incomplete,

        Exists,

        NewerThanProgramVersion
    }
}
