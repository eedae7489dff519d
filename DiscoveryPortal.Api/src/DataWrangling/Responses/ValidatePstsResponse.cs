/*
 * Carries the outcome of validating PST files: a success flag, error text, warnings and three path
 * lists that sort each file into corrupt, in use or valid. Create copies a domain validation
 * result field for field, and the computed flags work out their answers from the lists each time
 * they are read.
 */
using System.Collections.Generic;
using System.Linq;

using DiscoveryPortal.Domain.DataWrangling.Results;

namespace DiscoveryPortal.Api.DataWrangling.Responses;

public sealed record ValidatePstsResponse( bool Success, string Errors, IEnumerable<string> Warnings,
                                           IEnumerable<string> CorruptPstList,
                                           IEnumerable<string> InUsePstList, IEnumerable<string> ValidPstList )
{
    public bool    Success        { get; init; } = Success;
    public string  Errors         { get; init; } = Errors;
    public IEnumerable<string> Warnings { get; init; } = Warnings;

    /// <summary>All PST paths that were corrupt</summary>
    public IEnumerable<string> CorruptPstList { get; init; } = CorruptPstList;

    /// <summary>All PST paths that are currently in use</summary>
    public IEnumerable<string> InUsePstList { get; init; } = InUsePstList;

    /// <summary>All PST paths that are valid</summary>
    public IEnumerable<string> ValidPstList    { get; init; } = ValidPstList;
    /// <summary>
    /// True only when at least one path is valid and none is corrupt or in use, so an all-empty
    /// result gives false here but true for NoneValid.
    /// </summary>
    public bool                AllValid        => ValidPstList.Any() && ( !CorruptPstList.Any() && !InUsePstList.Any() );
    public bool                Corrupt         => CorruptPstList.Any();
    public bool                NoneValid       => !ValidPstList.Any();
    public bool                InUse           => InUsePstList.Any();

    public static ValidatePstsResponse Create( WranglerPstsValidationResult result )
    {
        return new ValidatePstsResponse( result.Success, result.Errors, result.Warnings, result.CorruptPstList,
                                         result.InUsePstList, result.ValidPstList );
    }
}
