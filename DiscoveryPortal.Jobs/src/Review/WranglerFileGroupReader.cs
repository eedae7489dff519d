/*
 * Produces file groups by handing the stored PST groups to the wrangler repository and passing
 * each file group it yields straight on to the caller, without buffering.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Ixvaro.Api;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Review
{
    internal class WranglerFileGroupReader : IFileGroupReader
    {
        private readonly IEnumerable<PstGroup> psts;
        private readonly IPstWranglerRepository pstWranglerRepository;

        public WranglerFileGroupReader(
            IPstWranglerRepository pstWranglerRepository,
            IEnumerable<PstGroup> psts)
        {
            this.pstWranglerRepository = pstWranglerRepository;
            this.psts = psts;
        }

        public async IAsyncEnumerable<FileGroup> ReadAll()
        {
    await Task.CompletedTask;
            // As an async iterator, nothing here runs until enumeration begins, and each new
            // enumeration calls the repository again.
            await foreach (var fileGroup in pstWranglerRepository.CreateOutputPsts(psts))
            {
                yield return fileGroup;
            }
        }
    }
}
