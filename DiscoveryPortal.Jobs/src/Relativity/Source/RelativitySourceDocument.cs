/*
 * Represents one Relativity document as a source document whose typed properties read and write
 * values through base methods keyed by RelativityFieldId. StaticFields lists the eight fields with
 * their types, and the reader passes that list when it builds each document.
 */
using DiscoveryPortal.Ixvaro.Api;

using VELMELIA.Communicator;

using System.Collections.Generic;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	internal sealed record RelativitySourceDocument : SourceDocument<RelativitySourceDocumentIdentifier>
	{
		/// <summary>
		/// Every document the reader creates shares this list. Each definition's type matches its
		/// property: bool for IsPasswordProtected, long for NativeFileSize and string for the other
		/// six.
		/// </summary>
		public static IReadOnlyList<FieldDefinition> StaticFields = new List<FieldDefinition>()
		{
			new FieldDefinition(RelativityFieldId.ArtifactId, typeof(string)),
			new FieldDefinition(RelativityFieldId.FileExtension, typeof(string)),
			new FieldDefinition(RelativityFieldId.FileName, typeof(string)),
			new FieldDefinition(RelativityFieldId.IdentityField, typeof(string)),
			new FieldDefinition(RelativityFieldId.IsPasswordProtected, typeof(bool)),
			new FieldDefinition(RelativityFieldId.NativeFileSize, typeof(long)),
			new FieldDefinition(RelativityFieldId.SourcePath, typeof(string)),
			new FieldDefinition(RelativityFieldId.TimeZone, typeof(string))
		};

		/// <summary>
		/// The reader wraps the same IdentityField value as both the source identifier and the
		/// Ixvaro import identifier.
		/// </summary>
		public RelativitySourceDocument(RelativitySourceDocumentIdentifier identifier, IDocumentIdentifier targetIdentifier, IEnumerable<FieldDefinition> fieldDefinitions) : base(identifier, targetIdentifier, fieldDefinitions)
		{
		}

		public string ArtifactId { get => GetValueAsString(RelativityFieldId.ArtifactId); set => SetValue(RelativityFieldId.ArtifactId, value); }
		public string FileExtension { get => GetValueAsString(RelativityFieldId.FileExtension); set => SetValue(RelativityFieldId.FileExtension, value); }
		public string FileName { get => GetValueAsString(RelativityFieldId.FileName); set => SetValue(RelativityFieldId.FileName, value); }
		public string IdentityField { get => GetValueAsString(RelativityFieldId.IdentityField); set => SetValue(RelativityFieldId.IdentityField, value); }
		/// <summary>
		/// Value-typed fields use GetValue&lt;T&gt; rather than the string getter the other
		/// properties use.
		/// </summary>
		public bool IsPasswordProtected { get => GetValue<bool>(RelativityFieldId.IsPasswordProtected); set => SetValue(RelativityFieldId.IsPasswordProtected, value); }
		public long NativeFileSize { get => GetValue<long>(RelativityFieldId.NativeFileSize); set => SetValue(RelativityFieldId.NativeFileSize, value); }
		public string SourcePath { get => GetValueAsString(RelativityFieldId.SourcePath); set => SetValue(RelativityFieldId.SourcePath, value); }
		public string TimeZone { get => GetValueAsString(RelativityFieldId.TimeZone); set => SetValue(RelativityFieldId.TimeZone, value); }
	}
}
