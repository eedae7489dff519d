/*
 * Callback pairing a file group whose compression finished with its upload container.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.DalveVan.Upload.Compression;

public delegate void FileGroupCompressionCompletedDelegate(FileGroup input, UploadContainer container);
