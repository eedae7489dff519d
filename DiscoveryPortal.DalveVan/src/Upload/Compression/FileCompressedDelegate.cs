/*
 * Callback reporting one compressed file with its size before and after compression.
 */
using DiscoveryPortal.Common;

namespace DiscoveryPortal.DalveVan.Upload.Compression;

public delegate void FileCompressedDelegate(FilePath file, long fileSizeUncompressed, long fileSizeCompressed);
