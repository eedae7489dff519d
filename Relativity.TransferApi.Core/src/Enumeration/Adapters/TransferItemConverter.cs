/*
 * Converts a file or directory node from enumeration into a TransferItemReference whose system
 * properties describe the node and whose custom properties start empty. Files are marked with
 * IsFile true and directories with false. A null input or any other type throws.
 */
namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using System.Collections.Generic;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Core.Telemetry;

internal sealed class TransferItemConverter : ITransferItemConverter
{
    /// <inheritdoc/>
    public TransferItemReference Convert(object input)
    {
        switch (input)
        {
            case IFile file:
                {
                    // Modified is converted to UTC before it passes through
                    // NewRelicValueConverter. A node without a parent gets an empty
                    // ParentAbsolutePath rather than null.
                    var systemProperties = new Dictionary<string, object>
                    {
                        { "AbsolutePath", file.AbsolutePath },
                        { "Extension", file.Extension },
                        { "Modified", NewRelicValueConverter.Convert(file.Modified.ToUniversalTime()) },
                        { "Name", file.Name },
                        { "ParentAbsolutePath", file.Parent?.AbsolutePath ?? string.Empty },
                        { "Size", file.Size }
                    };

                    return new TransferItemReference(
                        file.AbsolutePath!,
                        new Dictionary<string, string>(),
                        systemProperties,
                        true);
                }

            case IDirectory directory:
                {
                    // Directories carry no Extension or Size entries, so readers of
                    // SystemProperties must not expect those keys when IsFile is false.
                    var systemProperties = new Dictionary<string, object>
                    {
                        { "AbsolutePath", directory.AbsolutePath },
                        { "Modified", NewRelicValueConverter.Convert(directory.Modified.ToUniversalTime()) },
                        { "Name", directory.Name },
                        { "ParentAbsolutePath", directory.Parent?.AbsolutePath ?? string.Empty }
                    };

                    return new TransferItemReference(
                        directory.AbsolutePath!,
                        new Dictionary<string, string>(),
                        systemProperties,
                        false);
                }

            // Null gets its own ArgumentNullException. Any other type is out of range, including
            // an INode that is neither IFile nor IDirectory.
            case null:
                throw new ArgumentNullException(nameof(input));
            default:
                throw new ArgumentOutOfRangeException(nameof(input), Resources.InvalidParameterType);
        }
    }
}
