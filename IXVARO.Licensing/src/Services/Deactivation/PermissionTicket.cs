namespace IXVARO.Licensing.Services.Deactivation
{
    /// <summary>
    /// Record holding an activation id and ticket bytes; record equality compares the byte array by
    /// reference, not content, and ToString lists the bytes in decimal, so {1, 2} prints "1, 2".
    /// </summary>
    internal sealed record PermissionTicket
    {
        #region Properties
        public string ActivationId { get; set; }
        public byte[] Ticket { get; set; }
        #endregion

        public override string ToString()
        {
            return $"{nameof(PermissionTicket)}:\r\n" +
                   // ReSharper disable once LocalizableElement
                   $"\t{nameof(ActivationId)}: '{ActivationId}'\r\n" +
                   $"\t{nameof(Ticket)}: {string.Join(", ", Ticket)}";
        }
    }
}
