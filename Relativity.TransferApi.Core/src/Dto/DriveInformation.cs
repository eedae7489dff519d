namespace Relativity.TransferApi.Core.Dto;

using System.IO;
using System.Text;
using ByteSizeLib;

/// <summary>
/// Drive information transfer entity.
/// </summary>
internal sealed class DriveInformation
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DriveInformation"/> class.
    /// </summary>
    /// <remarks>If total size equals 0 it means that statistic is not retrieved yet.</remarks>
    /// <param name="driveFormat">Drive format.</param>
    /// <param name="driveType">The drive type.</param>
    /// <param name="totalSize">Total size of the drive.</param>
    /// <param name="totalFreeSpace">Total residual free space of the drive.</param>
    /// <param name="availableFreeSpace">User’s free space on a drive, in bytes.</param>
    public DriveInformation(string driveFormat, System.IO.DriveType driveType, ulong totalSize, ulong totalFreeSpace,
        ulong availableFreeSpace)
    {
        DriveFormat = driveFormat;
        DriveType = driveType;
        TotalSize = totalSize;
        TotalFreeSpace = totalFreeSpace;
        // A total size of zero gives 0% instead of dividing by zero. Example: 25 GiB free of 100
        // GiB gives 25.0.
        TotalFreeSpacePercent = totalSize == 0 ? 0 : totalFreeSpace * 100d / totalSize;
        AvailableFreeSpace = availableFreeSpace;
        AvailableFreeSpacePercent = totalSize == 0 ? 0 : availableFreeSpace * 100d / totalSize;
    }

    /// <summary>
    /// Gets drive format.
    /// </summary>
    public string DriveFormat { get; }

    /// <summary>
    /// Gets drive type.
    /// </summary>
    public DriveType DriveType { get; }

    /// <summary>
    /// Gets total residual free space of the drive in bytes.
    /// </summary>
    public ulong TotalFreeSpace { get; }

    /// <summary>
    /// Gets total residual free space of the drive in percentage.
    /// </summary>
    public double TotalFreeSpacePercent { get; }

    /// <summary>
    /// Gets total size of the drive in bytes.
    /// </summary>
    public ulong TotalSize { get; }

    /// <summary>
    /// Gets user’s free space on a drive, in bytes.
    /// </summary>
    public ulong AvailableFreeSpace { get; }

    /// <summary>
    /// Gets user’s free space on a drive, in percentage.
    /// </summary>
    public double AvailableFreeSpacePercent { get; }

    /// <summary>
    /// Creates a <see cref="DriveInformation"/> instance from the <see cref="DriveInfo"/>.
    /// When <see cref="DriveInfo"/> is not ready, some properties will has default values.
    /// </summary>
    public static DriveInformation FromDriveInfo(DriveInfo driveInfo)
    {
        if (!driveInfo.IsReady)
        {
            return new DriveInformation(null, driveInfo.DriveType, 0, 0, 0);
        }

        // Available free space can be less than total free space, due to user quotas.
        return new DriveInformation(driveInfo.DriveFormat, driveInfo.DriveType, (ulong)driveInfo.TotalSize,
            (ulong)driveInfo.TotalFreeSpace, (ulong)driveInfo.AvailableFreeSpace);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"{nameof(DriveType)}: {DriveType}");
        sb.AppendLine($"DriveFormat: {DriveFormat}");
        sb.AppendLine($"{nameof(TotalSize)}: {TotalSize} ({ByteSize.FromBytes(TotalSize)})");
        sb.AppendLine($"{nameof(TotalFreeSpace)}: {TotalFreeSpace} ({ByteSize.FromBytes(TotalFreeSpace)})");
        // The percentage is stored as 0 to 100, so it is divided by 100 before the "P" format,
        // which multiplies by 100 again.
        sb.AppendLine($"{nameof(TotalFreeSpacePercent)}: {TotalFreeSpacePercent / 100d:P}");
        sb.AppendLine($"{nameof(AvailableFreeSpace)}: {AvailableFreeSpace} ({ByteSize.FromBytes(AvailableFreeSpace)})");
        sb.AppendLine($"{nameof(AvailableFreeSpacePercent)}: {AvailableFreeSpacePercent / 100d:P}");
        return sb.ToString();
    }
}
