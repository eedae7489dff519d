namespace Relativity.TransferApi.Core.Dto;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Relativity.TransferApi.Interfaces.Dto;

/// <summary>
/// Represents an item transferred or to be transferred.
/// </summary>
internal class TransferItemReference : IReadWriteReference, IReadOnlyReference
{
    internal TransferItemReference(string absolutePath, bool? isFile = null)
        : this(absolutePath, new Dictionary<string, string>(), new Dictionary<string, object>(), isFile)
    {
    }

    internal TransferItemReference(string absolutePath, IDictionary<string, string> customProperties,
        bool? isFile = null)
        : this(absolutePath, customProperties, new Dictionary<string, object>(), isFile)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferItemReference"/> class.
    /// </summary>
    /// <param name="absolutePath">Path of the item, should be flow supported.</param>
    /// <param name="customProperties">Not system custom set of key value pairs.</param>
    /// <param name="systemProperties">System set of key value pairs.</param>
    /// <param name="isFile">Set if item is file or directory.
    /// <see langword="null"/> could be used when requesting directory as destination, and we cannot predict it's nature.
    /// Otherwise file processing is <see langword="true"/> and directory processing is <see langword="false"/></param>
    internal TransferItemReference(string absolutePath, IDictionary<string, string> customProperties,
        IDictionary<string, object> systemProperties, bool? isFile = null)
    {
        // A null path becomes empty and null dictionaries become new empty ones, so the properties
        // are never null.
        AbsolutePath = absolutePath ?? string.Empty;
        IsFile = isFile;
        CustomPropertiesSource = customProperties ?? new Dictionary<string, string>();
        SystemPropertiesSource = systemProperties ?? new Dictionary<string, object>();
    }

    private IDictionary<string, object> SystemPropertiesSource { get; }

    private IDictionary<string, string> CustomPropertiesSource { get; }

    /// <summary>
    /// Each read wraps the live dictionary, so later changes through CustomProperties show up in
    /// earlier read-only views.
    /// </summary>
    IReadOnlyDictionary<string, string> IReadOnlyReference.CustomProperties =>
        new ReadOnlyDictionary<string, string>(CustomPropertiesSource);

    /// <inheritdoc />
    public IReadOnlyDictionary<string, object> SystemProperties => new ReadOnlyDictionary<string, object>(SystemPropertiesSource);
    
    /// <inheritdoc />
    public IDictionary<string, string> CustomProperties => CustomPropertiesSource;

    /// <inheritdoc />
    public string AbsolutePath { get; }

    /// <inheritdoc />
    public bool? IsFile { get; }
}
