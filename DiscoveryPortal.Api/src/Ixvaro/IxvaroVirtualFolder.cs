/*
 * Builds an API view of an Ixvaro virtual folder, turning its id into a string beside name,
 * document count and child flag.
 */
namespace DiscoveryPortal.Api.Ixvaro
{
    internal sealed class IxvaroVirtualFolder
    {
        public int Documents { get; private init; }

        public bool HasChildren { get; private init; }

        public string Id { get; private init; }

        public string Name { get; private init; }

        /// <summary>
        /// Properties use private init, so outside code can set them only through this factory; a
        /// null argument throws on first read.
        /// </summary>
        public static IxvaroVirtualFolder Create(global::DiscoveryPortal.Ixvaro.IxvaroVirtualFolder ixvaroVirtualFolder)
        {
            return new IxvaroVirtualFolder
            {
                Id = ixvaroVirtualFolder.Id.ToString(),
                Name = ixvaroVirtualFolder.Name,
                Documents = ixvaroVirtualFolder.Documents,
                HasChildren = ixvaroVirtualFolder.HasChildren
            };
        }
    }
}
