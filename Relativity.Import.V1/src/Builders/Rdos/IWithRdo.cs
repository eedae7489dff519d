using System;
using Relativity.Import.V1.Builders.Documents;
using Relativity.Import.V1.Models.Settings;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// Final RDO step that returns the finished ImportRdoSettings.
	/// </summary>
	public interface IWithRdo
	{
		/// <summary>
		/// Configures general import settings for RDO
		/// </summary>
		/// <param name="action">Builder action to configure specific settings for RDO</param>
		ImportRdoSettings WithRdo(Func<IWithRdoSetting, IFinalInnerBuilder> action);
	}
}
