/*
 * Holds one pending import source (folder, loose-file group or UFDR), with its custodian, display
 * text, input string and grouped file paths.
 */
using System.Collections.Generic;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ImportSets
{
  public class ImportSource
  {
    /// <summary>
    /// LooseFiles starts empty, so grouped paths can be added straight away.
    /// </summary>
    public ImportSource() => this.LooseFiles = new List<string>();

    public ImportCustodian Custodian { get; set; }

    public string Description { get; set; }

    public int Id { get; set; }

    public string Input { get; set; }

    public bool IsUfdr { get; set; }

    public string Key { get; set; }

    public List<string> LooseFiles { get; set; }

    public string Name { get; set; }

    public SourceType SourceType { get; set; }

    public string UfdrPhoneNumbers { get; set; } = string.Empty;
  }
}
