/*
 * Init-only calendar appointment data for an inventory item. Start and end are nullable.
 * Recurrence details and the Required, Optional and Resources attendee lists are each held as a
 * single string rather than a parsed structure.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

[DebuggerDisplay("{InventoryId}")]
public sealed class EmailAppointment
{
    #region Properties

    public DateTime? AppointmentEnd { get; init; }

    public DateTime? AppointmentStart { get; init; }

    public string AppointmentType { get; init; }

    public int InventoryId { get; init; }

    public bool IsAllDayEvent { get; init; }

    public bool IsRecurring { get; init; }

    public string Location { get; init; }

    public string MeetingStatus { get; init; }

    public string Optional { get; init; }

    public string Organizer { get; init; }

    public string RecurrencePattern { get; init; }

    public string RecurrenceType { get; init; }

    public string Required { get; init; }

    public string Resources { get; init; }

    #endregion Properties
}
