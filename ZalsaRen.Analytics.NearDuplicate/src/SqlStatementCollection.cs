using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// A extension collection of SQL Statements that also holds some information about the version.
    /// </summary>
    internal class SqlStatementCollection : ReadOnlyCollection<SqlStatement>
    {
        /// <summary>
        /// The Schema version in this collection.
        /// </summary>
        public int SchemaVersion { get; private set; }

        /// <summary>
        /// Creates the collection from a list of SQL Statements and the Schema version.
        /// </summary>
        /// <param name="statements">List of SQL statements to be contained.</param>
        /// <param name="version">Schema version of those statements.</param>
        public SqlStatementCollection(List<SqlStatement> statements, int version)
            : base(statements)
        {
            SchemaVersion = version;
        }

        /// <summary>
        /// Parses the XML in the specified data and returns a collection of Sql Statements.
        /// </summary>
        /// <param name="xml">The XML to be read.</param>
        public static SqlStatementCollection ReadXml(string xml)
        {
            return ReadXml(XDocument.Parse(xml));
        }

        /// <summary>
        /// Parses the XML in the specified data and returns a collection of Sql Statements.
        /// </summary>
        /// <param name="data">The XML to be read.</param>
        public static SqlStatementCollection ReadXml(XDocument data)
        {
            // Validation runs on a copy, so any schema info the validator attaches stays off the
            // caller's document; a schema violation throws before anything is parsed.
            ValidateXml(new XDocument(data));

            var statements = new List<SqlStatement>();
            var statementNS = data.Root.Name.Namespace;

            XElement root = data.Root;
            // The Version attribute is parsed with the invariant culture, so a machine's locale
            // cannot change the number read.
            var version = int.Parse(root.Attribute("Version").Value, CultureInfo.InvariantCulture);

            // Only direct Statement children in the root's own namespace are read; others are
            // ignored.
            foreach (var element in root.Elements(statementNS + "Statement"))
            {
                // Insert the statement.
                statements.Add(new SqlStatement(element));
            }

            // Now that all the statements have been created, handle the references
            var resolved = new HashSet<SqlStatement>();
            foreach (var statement in statements.Where(s => !string.IsNullOrEmpty(s._referenceSource)))
            {
                // References are resolved only after every statement exists, so a statement may
                // refer to one defined later in the file. First throws if no statement has the
                // referenced name; with duplicate names the first one wins.
                ResolveInOrder(statement, statements, resolved);
            }

            // The collection wraps this list, and nothing outside holds the list, so the
            // statements cannot be changed afterwards.
            return new SqlStatementCollection(statements, version);
        }

        private static void ResolveInOrder(SqlStatement statement, List<SqlStatement> statements, HashSet<SqlStatement> resolved)
        {
            if (string.IsNullOrEmpty(statement._referenceSource) || !resolved.Add(statement))
            {
                return;
            }

            var source = statements.Where(s => s.Name == statement._referenceSource).First();
            ResolveInOrder(source, statements, resolved);
            statement.ResolveReference(source);
        }

        private static void ValidateXml(XDocument data)
        {
            var schemaSet = new XmlSchemaSet();
            var assembly = Assembly.GetExecutingAssembly();
            schemaSet.Add(null, XmlReader.Create(assembly.GetManifestResourceStream("ZalsaRen.Analytics.NearDuplicate.Project.Database.ProjectSqlStatements.xsd")));
            data.Validate(schemaSet, null);
        }
    }
}
