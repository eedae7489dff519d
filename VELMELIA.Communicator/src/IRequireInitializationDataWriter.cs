namespace VELMELIA.Communicator
{
    /// <summary>
    /// A writer that must be initialized before the workflow writes to it.
    /// </summary>
    public interface IRequireInitializationDataWriter<TInput> : IDataWriter<TInput>, IRequireInitialization
    {
    }
}
