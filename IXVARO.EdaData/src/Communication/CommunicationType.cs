namespace IXVARO.EdaData.Communication;

/// <summary>
/// Stored in a byte, so the values must stay within 0 to 255.
/// </summary>
public enum CommunicationType : byte
{
    None,
    Email,
    AppointmentItem,
    Task,
    Journal,
    Calendar,
    Call,
    Sms,
    Chat,
    VoiceMail,
}
