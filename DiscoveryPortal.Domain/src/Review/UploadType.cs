/*
 * Transfer methods available for uploads, numbered from zero in declaration order.
 */
namespace DiscoveryPortal.Domain.Review;

public enum UploadType
{
    Smb,
    Ftp,
    Local,
    LanrozoInternal,
    Sftp
}
