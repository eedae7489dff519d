/*
 * Disposable contract for a component whose work runs through a single Run call.
 */
using System;

namespace Production.Imaging.Producers
{
    internal interface IProducer : IDisposable
    {
        void Run();
    }
}
