/*
 * SqlStatement parses one Statement XML element into a name, a type and command text per Target.
 * Alternatively, the element holds a reference to another statement by name, which
 * ResolveReference fills in later by sharing the source's command dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
namespace ZalsaRen.Analytics.NearDuplicate
{
    internal class SqlStatement
    {
        private Dictionary<Target, string> _commands;
        internal string _referenceSource;

        public string Name { get; private set; }
        public string Type { get; private set; }

        internal SqlStatement(XElement statementXml)
        {
            if (statementXml.Name.LocalName != "Statement")
            {
                throw new ArgumentException("Argument must be an element of type Statement");
            }
            var ns = statementXml.Name.Namespace;
            _commands = new Dictionary<Target, string>();
            // A missing Name or Type attribute throws NullReferenceException through .Value.
            Name = statementXml.Attribute("Name").Value;
            Type = statementXml.Attribute("Type").Value;
            var name = statementXml.Element(ns + "Reference");
            if (name != null)
            {
                _referenceSource = name.Attribute("Source").Value;
                // A reference skips the Command elements, leaving the dictionary empty until it is
                // resolved.
                return;
            }
            foreach (var command in statementXml.Elements(ns + "Command"))
            {
                // Target names are parsed case-sensitively, and a second command for the same
                // target makes Add throw.
                var target = (Target)Enum.Parse(typeof(Target), command.Attribute("Target").Value);
                _commands.Add(target, command.Value.Trim());
            }
        }
        internal void ResolveReference(SqlStatement source)
        {
            if (source.Name != _referenceSource)
            {
                throw new ArgumentException("Reference/source mismatch");
            }
            _commands = source._commands;
            _referenceSource = null;
        }
        /// <summary>
        /// Falls back to Default, then to null; for example, a statement with only a Default
        /// command returns that command for SqlServer.
        /// </summary>
        public string GetCommand(Target targetType)
        {
            if (_commands.ContainsKey(targetType))
            {
                return _commands[targetType];
            }
            if (_commands.ContainsKey(Target.Default))
            {
                return _commands[Target.Default];
            }
            return null;
        }
    }
}
