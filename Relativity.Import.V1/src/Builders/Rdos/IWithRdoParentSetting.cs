using Relativity.Import.V1.Builders.Documents;

namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// Last RDO setting step; both options return the final builder.
	/// </summary>
	public interface IWithRdoParentSetting
	{
		/// <summary>
		/// Maps given column index to parent RDO 
		/// </summary>
		/// <param name="columnIndex">Relative column index in source file of the import</param>
		/// <returns>Final builder</returns>
		IFinalInnerBuilder WithParentColumnIndex(int columnIndex);
		
		/// <summary>
		/// Initiate import to target parent workspace RDO
		/// </summary>
		/// <returns>Final builder</returns>
		IFinalInnerBuilder WithoutParentColumnIndex();
	}
}
