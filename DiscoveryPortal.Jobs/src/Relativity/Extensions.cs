/*
 * Extension helpers for the Relativity jobs: one strips a trailing directory separator from a
 * path, and two translate the domain's Relativity enums into the matching enums of the Relativity
 * API library, one case at a time.
 */
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Relativity;
using System;
using NativeFileCopyModeEnum = VELMELIA.RelativityApi.Common.Enums.NativeFileCopyModeEnum;
using OverwriteModeEnum = VELMELIA.RelativityApi.Common.Enums.OverwriteModeEnum;

namespace DiscoveryPortal.Jobs.Relativity
{
    internal static class Extensions
    {
        public static string RemoveBackslash(this string path)
        {
            // Only the last character is dropped, so a path ending in two separators keeps one of
            // them.
            return path.EndsWith($"{DirectoryPath.DirectorySeparatorChar}") ? path[..^1] : path;
        }

        public static NativeFileCopyModeEnum ToRelApi(this RelativityEnums.RelativityNativeFileCopyModeEnum nativeFileCopyMode)
        {
            // Any value outside the three listed members, such as an undefined integer cast to the
            // enum, throws instead of being mapped to some default.
            return nativeFileCopyMode switch
            {
                RelativityEnums.RelativityNativeFileCopyModeEnum.CopyFiles => NativeFileCopyModeEnum.CopyFiles,
                RelativityEnums.RelativityNativeFileCopyModeEnum.DoNotImportNativeFiles => NativeFileCopyModeEnum.DoNotImportNativeFiles,
                RelativityEnums.RelativityNativeFileCopyModeEnum.SetFileLinks => NativeFileCopyModeEnum.SetFileLinks,
                _ => throw new ArgumentOutOfRangeException(nameof(nativeFileCopyMode))
            };
        }

        public static OverwriteModeEnum ToRelApi(this RelativityEnums.RelativityOverwriteModeEnum overwriteMode)
        {
            // Same strict mapping as above: unlisted values throw ArgumentOutOfRangeException.
            return overwriteMode switch
            {
                RelativityEnums.RelativityOverwriteModeEnum.Append => OverwriteModeEnum.Append,
                RelativityEnums.RelativityOverwriteModeEnum.Overlay => OverwriteModeEnum.Overlay,
                RelativityEnums.RelativityOverwriteModeEnum.AppendOverlay => OverwriteModeEnum.AppendOverlay,
                _ => throw new ArgumentOutOfRangeException(nameof(overwriteMode))
            };
        }
    }
}
