/*
 * Positional settings for saving a filter template: excluded file types, target path, overwrite
 * flag and optional dates.
 */
using System;
using System.Collections.Generic;

namespace DiscoveryPortal.Domain.DataWrangling.Configs;

public sealed record SaveFilterTemplateFileConfiguration(
  IList<string> FiletypesToExclude,
  string FilePath,
  bool Overwrite,
  DateTime? StartDate,
  DateTime? EndDate);
