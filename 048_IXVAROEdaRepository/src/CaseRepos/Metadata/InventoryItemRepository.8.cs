using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
  internal sealed partial class InventoryItemRepository : IInventoryItemRepository
  {
  }
}
