using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Azure.Interfaces.Synchronizators.Base
{
    /// <summary>
    /// A helper class for managing task concurrency based on a slot system.
    /// <para>
    /// The class will control the concurrency of multiple clients competing for a limited number of slots based on the
    /// maximum number of slots allowed to be used.  This class has the ability to increase or decrease the maximum limited
    /// at anytime during operation.
    /// </para>
    /// <para>
    /// The class calculcates on the max number of slots allowed and the number of slots used to determine whether a calling client
    /// should wait until such time as the limit is such that they can proceed.  When used correctly we can stablize multiple
    /// clients trying to obtain slots and have them handled on a first-come, first-serve basis.
    /// </para>
    /// <para>
    /// For example:
    /// Say we have three clients trying to obtain a certain number of slots, and that the maximum
    /// number of slots available is 10.  Client 1 comes in and obtains 3, leaving 7 available.  Client two comes in and
    /// tries to acquire 5, which is accomplished leaving 2 available.  Client 3 comes in and tries to acquire 3, but cannot
    /// leaving it waiting on an awaitable task result.
    /// </para>
    /// <para>
    /// Client one, finishing his task, can call Dispose() on the object returend in the Acquire method that freed up the 3 slots
    /// it obtained.  These are then made available for other clients who are waiting including Client 3 who then can take its 3 allotted 
    /// slots and continue its task.
    /// </para>
    /// </summary>
    /// <remarks>
    /// The full mechanincs of how this works are such that we use the available locks in the C# framework and a system based on a 
    /// manual-gated lock coupled with a counted lock (SemaphoreSlim).  In short though we are leveraging the AsyncLocks available to us in the
    /// Nit.AsyncEx library and building out our own system to control a queue system of waiting clients.  This is done by first leveraging
    /// a locking mechinism when adjusting the SemlockSlim limit.  This counted lock will allow all clients to potentially obtain their
    /// desired number of slots with no waiting. We then look to see if the client can acquire its slots, which will interally handle
    /// waiting until such time as the SemlockSlim can handle the client acquiring the slots.  
    /// <para/>
    /// <para>
    /// With this design when a client permanently wants to adjust the SemLockSlim limit we obtain a lock.  Once obtained we can set the limit
    /// of the SemLockSlim, as well as the parallel number of AsyncLock classes we will need to distribute valmenix when a client is given the number
    /// of slots it desires.
    /// </para>
    /// <para>
    /// When a client wants to try and obtain the slots it needs, we tell it to wait as well using the same AsyncLock mechinism that is handling
    /// the setting of the limit on the SemLockSlimit.  This sets up a gated mechanism where only one client will make it to the manual lock
    /// which will then ask the SemLockSlim to wait until such time as it can obtain the slots it desires. At that point we allow the clietn to leave
    /// and execute its task and release all slots when the call to Dispose is encountered. 
    /// </para>
    /// </remarks>
    internal interface ISynchronizer
    {
        /// <summary>
        /// Gets the maximum number of slots.
        /// </summary>
        long Limit { get; }

        /// <summary>
        /// Number of clients waiting for slots; with a limit of 10 and 9 in use, a client asking
        /// for 2 waits and is counted here.
        /// </summary>
        long QueueCount { get; }

        /// <summary>
        /// Gets the number of slots available.
        /// </summary>
        long SlotsAvailable { get; }
        
        /// <summary>
        /// Gets the slots in use.
        /// </summary>
        long SlotsUsed { get; }

        /// <summary>
        /// Asynchronously acquires the specified number of slots using the a wait method for locking to ensure that concurrent
        /// client tasks are able to be performed on a first-in/first-out basis.
        /// </summary>
        /// <param name="slotsToAcquire">The number of slots to acquire; must be at least 1.</param>
        /// <param name="cancellationToken">The cancellation token to use to cancel acquiring.</param>
        Task<IDisposable> AcquireAsync(long slotsToAcquire, CancellationToken cancellationToken);

        /// <summary>
        /// Sets the number of slots available for use.
        /// </summary>
        /// <param name="newLimit">The new slot count limit.</param>
        void SetLimit(long newLimit);
    }
}
