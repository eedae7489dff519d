/*
 * Creates an ITapiProgressObservable from a supplied IJobUpdateAdapter.
 */
namespace CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters
{
    internal interface ITapiProgressObservableFactory
    {
        ITapiProgressObservable Create(IJobUpdateAdapter jobUpdateAdapter);
    }
}
