namespace CallaRo.Interfaces.Builder
{
	using CallaRo.Interfaces.Authentication;

	/// <summary>
	/// First step of a client builder: the authentication.
	/// </summary>
	/// <typeparam name="T">The builder handed out at the end.</typeparam>
	public interface IRequiredAuthentication<T>
	{
		/// <summary>
		/// Sets the authentication provider.
		/// </summary>
		/// <param name="authenticationProvider">The provider.</param>
		/// <returns>The next step.</returns>
		IRequiredClientName<T> WithAuthentication(IRelativityAuthenticationProvider authenticationProvider);
	}

	/// <summary>
	/// Second step of a client builder: the client name.
	/// </summary>
	/// <typeparam name="T">The builder handed out at the end.</typeparam>
	public interface IRequiredClientName<T>
	{
		/// <summary>
		/// Sets the name the client is known by in logs and telemetry.
		/// </summary>
		/// <param name="clientName">The client name.</param>
		/// <returns>The next step.</returns>
		IRequiredWorkspaceContext<T> WithClientName(string clientName);
	}

	/// <summary>
	/// Last step of a client builder: the workspace context.
	/// </summary>
	/// <typeparam name="T">The builder handed out.</typeparam>
	public interface IRequiredWorkspaceContext<T>
	{
		/// <summary>
		/// Works in the staging explorer (admin) context.
		/// </summary>
		/// <returns>The builder.</returns>
		T WithStagingExplorerContext();

		/// <summary>
		/// Works in the context of a workspace.
		/// </summary>
		/// <param name="workspaceId">The workspace id (zero or more).</param>
		/// <returns>The builder.</returns>
		T WithWorkspaceContext(int workspaceId);
	}
}
