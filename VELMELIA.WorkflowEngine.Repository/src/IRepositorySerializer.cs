/*
 * Declares conversion of repository contents to a single string and back, in blocking and
 * Task-returning forms.
 */
namespace VELMELIA.WorkflowEngine.Repository
{
    using VELMELIA.WorkflowEngine.Common;
    using System.ComponentModel;
    using System.Threading.Tasks;

    [ImmutableObject( true )]
    public interface IRepositorySerializer
    {
        void Deserialize(string serializedRepository);

        Task DeserializeAsync(string serializedRepository);

        /// <summary>
        /// Serialize takes a selection of what to write and a per-repository entry limit, while
        /// Deserialize needs only the string.
        /// </summary>
        string Serialize( RepositorySerializations serializations, int maxNumberOfEntriesPerRepository);

        Task<string> SerializeAsync( RepositorySerializations serializations, int maxNumberOfEntriesPerRepository);
    }
}
