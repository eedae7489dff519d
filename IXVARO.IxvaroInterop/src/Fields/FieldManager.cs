/*
 * Supplies the field definitions for documents and turns them into field collections through the
 * factory. It merges repository fields with a fixed built-in set. The merged list is loaded on
 * first use and kept until Create adds a field; Create drops the cache so the next read reloads
 * it. A separate fixed definition set backs the DOCFiles collection and is built once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.Repositories;

namespace IXVARO.IxvaroInterop.Fields
{
	public class FieldManager : IEnumerable<FieldDefinition>, IEnumerable
	{
		private readonly IFieldRepository _repository;

		/// <summary>
		/// Null until first read. Create resets it to null so the next access reloads from the
		/// repository.
		/// </summary>
		private IList<FieldDefinition> _fieldDefinitions;

		/// <summary>
		/// Built once from DocFileFields and never reset.
		/// </summary>
		private IList<FieldDefinition> _docFilesfieldDefinitions;

		private readonly IFieldFactory _fieldFactory;

		private IList<FieldDefinition> FieldDefinitions
		{
			get
			{
				if (_fieldDefinitions == null)
				{
					try
					{
						// Any repository failure becomes a IxvaroDatabaseException that keeps the
						// original exception as its inner exception.
						_fieldDefinitions = _repository.GetAllFields().Concat(InternalFields)
							.ToList();
					}
					catch (Exception ex)
					{
						throw new IxvaroDatabaseException("Error initializing field list: Operation raised " + ex.GetType().Name, ex);
					}
				}
				return _fieldDefinitions;
			}
		}

		/// <summary>
		/// A new array is built on each access. FieldDefinitions copies it into the cached list
		/// after the repository fields.
		/// </summary>
		public IEnumerable<FieldDefinition> InternalFields => new FieldDefinition[8]
		{
			new FieldDefinition("AttachLvl", FieldType.TinyInt, 0, system: true, locked: true, isInternal: true),
			new FieldDefinition("AttachPID", FieldType.Numeric, 0, system: true, locked: true),
			new FieldDefinition("Path", FieldType.Text, 255, system: true, locked: true),
			new FieldDefinition("OcrStatus", FieldType.AnsiText, 1, system: true, locked: true),
			new FieldDefinition("ImageExt", FieldType.Text, 4, system: true, locked: true, isInternal: true),
			new FieldDefinition("Volume", FieldType.Lookup, 0, system: true, locked: true, isInternal: true),
			new FieldDefinition("DocOrder", FieldType.Numeric, 0, system: true, locked: true, isInternal: true),
			new FieldDefinition("BegDoc#", FieldType.AnsiText, 50, system: true, locked: true, isInternal: true)
		};

		private IEnumerable<FieldDefinition> DocFilesFieldDefinitions
		{
			get
			{
				if (_docFilesfieldDefinitions == null)
				{
					try
					{
						_docFilesfieldDefinitions = DocFileFields.ToList();
					}
					catch (Exception ex)
					{
						throw new IxvaroDatabaseException("Error initializing field list: Operation raised " + ex.GetType().Name, ex);
					}
				}
				return _docFilesfieldDefinitions;
			}
		}

		private IEnumerable<FieldDefinition> DocFileFields => new FieldDefinition[8]
		{
			new FieldDefinition("ID", FieldType.Numeric, 0, system: true, locked: true),
			new FieldDefinition("EdaId", FieldType.Numeric, 0, system: true, locked: true),
			new FieldDefinition("Path", FieldType.Text, 255, system: true, locked: true),
			new FieldDefinition("OcrStatus", FieldType.Text, 1, system: true, locked: true),
			new FieldDefinition("Volume", FieldType.Lookup, 0, system: true, locked: true, isInternal: true),
			new FieldDefinition("TextFilePath", FieldType.Memo, 4000, system: true, locked: true, isInternal: true),
			new FieldDefinition("TextState", FieldType.TinyInt, 0, system: false, locked: true, isInternal: true),
			new FieldDefinition("IndexPath", FieldType.Text, 0, system: false, locked: true, isInternal: true)
		};

		internal FieldManager(IFieldRepository repository, IFieldFactory fieldFactory)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			if (fieldFactory == null)
			{
				throw new ArgumentNullException("fieldFactory");
			}
			_repository = repository;
			_fieldFactory = fieldFactory;
		}

		/// <summary>
		/// Enumerates the cached list. A Create during enumeration only replaces the field, so a
		/// running enumerator keeps reading the old list.
		/// </summary>
		public IEnumerator<FieldDefinition> GetEnumerator()
		{
			return FieldDefinitions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Builds new field objects from the merged definitions on every call.
		/// </summary>
		internal FieldCollection GetFieldCollection()
		{
			return new FieldCollection(_fieldFactory.BuildFields(FieldDefinitions));
		}

		internal FieldCollection GetDocFilesFieldCollection()
		{
			return new FieldCollection(_fieldFactory.BuildFields(DocFilesFieldDefinitions));
		}

		/// <summary>
		/// A DuplicateNameException from the repository is swallowed, so creating an existing name
		/// changes nothing. The cache is cleared either way.
		/// </summary>
		public void Create(FieldDefinition definition)
		{
			try
			{
				_repository.Create(definition);
			}
			catch (DuplicateNameException)
			{
			}
			_fieldDefinitions = null;
		}

		public FieldCollection FieldsOfType(FieldType fieldType)
		{
			// Keeps only fields that implement IFieldsTableField, have the requested type and are
			// not internal. For example, asking for Lookup skips the internal Volume definition.
			// Field objects of other kinds are dropped.
			return new FieldCollection(GetFieldCollection().ConcreteFields.Select((IField x) => new
			{
				A = x,
				B = (x as IFieldsTableField)
			}).Where(a => a.B != null && a.B.Definition.Type == fieldType && !a.B.Definition.IsInternalField).Select(a => a.A));
		}
	}
}
