/*
 * Describes a Relativity target document as a record whose seven typed properties read and write
 * values keyed by RelativityFieldId through the base GetValue and SetValue. The static field list
 * pairs each of those ids with its value type. The constructor hands the identifier, source
 * identifier and field definitions to the base record unchanged.
 */
using System.Collections.Generic;
using VELMELIA.Communicator;
using Fields = VELMELIA.Communicator.Fields;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal sealed record RelativityTargetDocument : TargetDocument<RelativityTargetDocumentIdentifier>
{
	/// <summary>
	/// The `new` modifier hides the base StaticFields, so code that reads the list through
	/// TargetDocument gets the base member, not this one. Each type listed here must match the
	/// generic type its property below uses.
	/// </summary>
	public new static IReadOnlyList<FieldDefinition> StaticFields = new List<FieldDefinition>
	{
		new(RelativityFieldId.ExtractedText, typeof(Fields.ExtractedText)),
		new(RelativityFieldId.FileName, typeof(string)),
		new(RelativityFieldId.FileSize, typeof(long)),
		new(RelativityFieldId.FolderPath, typeof(string)),
		new(RelativityFieldId.ImageFilePaths, typeof(IEnumerable<string>)),
		new(RelativityFieldId.ImageFileSizes, typeof(IEnumerable<long>)),
		new(RelativityFieldId.NativeFilePath, typeof(string)),
	};

	public RelativityTargetDocument(RelativityTargetDocumentIdentifier identifier, IDocumentIdentifier sourceIdentifier, IEnumerable<FieldDefinition> fieldDefinitions)
		: base(identifier, sourceIdentifier, fieldDefinitions)
	{
	}

	/// <summary>
	/// Each accessor's type argument must agree with the matching StaticFields entry; for example,
	/// FileSize is read as long because it is registered as typeof(long).
	/// </summary>
	public Fields.ExtractedText ExtractedText
	{
		get => GetValue<Fields.ExtractedText>(RelativityFieldId.ExtractedText);
		set => SetValue(RelativityFieldId.ExtractedText, value);
	}

	public string FileName
	{
		get => GetValue<string>(RelativityFieldId.FileName);
		set => SetValue(RelativityFieldId.FileName, value);
	}

	public long FileSize
	{
		get => GetValue<long>(RelativityFieldId.FileSize);
		set => SetValue(RelativityFieldId.FileSize, value);
	}

	public string FolderPath
	{
		get => GetValue<string>(RelativityFieldId.FolderPath);
		set => SetValue(RelativityFieldId.FolderPath, value);
	}

	public IEnumerable<string> ImageFilePaths
	{
		get => GetValue<IEnumerable<string>>(RelativityFieldId.ImageFilePaths);
		set => SetValue(RelativityFieldId.ImageFilePaths, value);
	}

	public IEnumerable<long> ImageFileSizes
	{
		get => GetValue<IEnumerable<long>>(RelativityFieldId.ImageFileSizes);
		set => SetValue(RelativityFieldId.ImageFileSizes, value);
	}

	public string NativeFilePath
	{
		get => GetValue<string>(RelativityFieldId.NativeFilePath);
		set => SetValue(RelativityFieldId.NativeFilePath, value);
	}
}
