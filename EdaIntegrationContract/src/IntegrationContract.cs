using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591
namespace EdaIntegrationContract
{
    /// <summary>
    /// The base surface that every platform connection exposes. Specialised integrations derive
    /// from it, so anything added here must be implemented by all of them.
    /// </summary>
    public interface IExploreIntegration
    {
        /// <summary>
        /// Entry point for listing, creating, opening and deleting cases on this connection.
        /// </summary>
        ICaseManager Cases { get; }
    }

    /// <summary>
    /// Representation of EDA CNR API.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IDalveVanIntegration : IExploreIntegration
    {
        /// <summary>
        /// These three settings are plain get/set strings with no validation at the contract level.
        /// Implementations decide when they are read, so set them before using Cases.
        /// </summary>
        string PriviDorCommunicatorInterfaceLibrary { get; set; }
        string DalveVanConnectionString { get; set; }
        string DalveVanCallbackFolder { get; set; }
    }

    /// <summary>
    /// Obtain interfaces to the components of the EDA platform.
    /// </summary>
    public interface IEdaIntegration
    {
        /// <summary>
        /// Obtain an interface to the Explore API.
        /// </summary>
        /// <param name="mgmtDbConnectionString">Override the default SQL Server management database connection string to use. When populated
        /// with valid information and no other specification of a management database connection string has been made, it will be the value
        /// used going forward instead of the values set in the IsysConfig.xml file.  See documentation on the IIS\SSIS Install Wizards for
        /// configuring non-standard database connection strings for additional configuration details.</param>
        /// <returns>An interface to the Explore API.</returns>
        IExploreIntegration ConnectToExplore(string mgmtDbConnectionString = null);

        /// <summary>
        /// Obtain an interface to the Turbo Import API.
        /// </summary>
        /// <param name="mgmtDbConnectionString">Override the default SQL Server management database connection string to use. When populated
        /// with valid information and no other specification of a management database connection string has been made, it will be the value
        /// used going forward instead of the values set in the IsysConfig.xml file.  See documentation on the IIS\SSIS Install Wizards for
        /// configuring non-standard database connection strings for additional configuration details.</param>
        /// <returns>An interface to the Turbo Import API.</returns>
        ITurboImportIntegration ConnectToTurboImport(string mgmtDbConnectionString = null);

        /// <summary>
        /// Representation of EDA CNR API.
        /// </summary>
        /// <param name="mgmtDbConnectionString">Override the default SQL Server management database connection string to use. When populated
        /// with valid information and no other specification of a management database connection string has been made, it will be the value
        /// used going forward instead of the values set in the IsysConfig.xml file.  See documentation on the IIS\SSIS Install Wizards for
        /// configuring non-standard database connection strings for additional configuration details.</param>
        /// <returns>An interface to the CNR API.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        IDalveVanIntegration ConnectToDalveVan(string mgmtDbConnectionString = null);
    }

    /// <summary>
    /// Interface for backwards compartibility objects like Explore custodians and importsets
    /// </summary>
    public interface IEdaIntegrationEntity
    {
    }

    /// <summary>
    /// Backwards API type compartibility interface of the IEdaIntegrationType for unique items
    /// </summary>
    public interface IEdaIntegrationUniqueEntity : IEdaIntegrationEntity
    {
        /// <summary>
        /// Shared integer identity for entities kept for backward compatibility. Derived interfaces
        /// that redeclare Id with "new" must return this same value.
        /// </summary>
        int Id { get; }
    }
}
