/*
 * Collects the three values every client needs, in a fixed order: authentication, then client
 * name, then workspace context. Each step stores its value and returns this same object typed as
 * the next step's interface, so a caller reaches the concrete builder only after all three are
 * set. The final step calls the subclass's GetBuilder.
 */
using CallaRo.Core.Extensions;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Builder;

namespace CallaRo.Azure.Clients.Builder
{
    internal abstract class RequiredBuilderParams<T> : IRequiredAuthentication<T>, IRequiredClientName<T>, IRequiredWorkspaceContext<T>
    {
        /// <summary>
        /// Subclasses return their concrete builder wrapping this object; that builder reads the
        /// internal properties when building.
        /// </summary>
        protected abstract T GetBuilder();

        internal string ClientName { get; private set; }

        internal int WorkspaceId { get; private set; }

        internal IRelativityAuthenticationProvider AuthenticationProvider { get; private set; }

        /// <inheritdoc cref="IRequiredAuthentication{T}.WithAuthentication(IRelativityAuthenticationProvider)" />
        public IRequiredClientName<T> WithAuthentication(IRelativityAuthenticationProvider authenticationProvider)
        {
            authenticationProvider.RequireNonNull(nameof(authenticationProvider));

            AuthenticationProvider = authenticationProvider;
            return this;
        }

        /// <inheritdoc cref="IRequiredClientName{T}.WithClientName(string)" />
        public IRequiredWorkspaceContext<T> WithClientName(string clientName)
        {
            clientName.RequireNonNull(nameof(clientName));
            // The value is checked twice, first for null and then for null or empty, before it is
            // stored.
            clientName.RequireNonNullOrEmpty(nameof(clientName));

            ClientName = clientName;

            return this;
        }

        /// <inheritdoc cref="IRequiredWorkspaceContext{T}.WithStagingExplorerContext()" />
        public T WithStagingExplorerContext()
        {
            // The staging explorer context is stored as the fixed workspace id -1. The other path,
            // WithWorkspaceContext, passes its value through RequireNonNegativeNumber.
            WorkspaceId = -1;
            return GetBuilder();
        }

        /// <inheritdoc cref="IRequiredWorkspaceContext{T}.WithWorkspaceContext(int)" />
        public T WithWorkspaceContext(int workspaceId)
        {
            workspaceId.RequireNonNegativeNumber(nameof(workspaceId));

            WorkspaceId = workspaceId;
            return GetBuilder();
        }
    }
}
