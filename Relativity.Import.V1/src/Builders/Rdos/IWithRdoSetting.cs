namespace Relativity.Import.V1.Builders.Rdos
{
	/// <summary>
	/// The parameter is named artifactId, yet the method stores the artifact type ID.
	/// </summary>
	public interface IWithRdoSetting
	{
		/// <summary>
		/// Configures import providing RDO Artifact ID
		/// </summary>
		/// <param name="artifactId">Artifact ID</param>
		IWithRdoParentSetting WithArtifactTypeId(int artifactId);
	}
}
