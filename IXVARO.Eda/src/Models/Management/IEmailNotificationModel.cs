/*
 * Declares the email notification operations: listing, adding, reading, updating and deleting
 * notification records, describing events by activity or event type id, sending notifications for
 * a case activity, and checking mail server settings.
 */
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    public interface IEmailNotificationModel
    {
        ICollection<EmailNotificationDisplayData> GetAllNotifications();

        ICollection<EmailNotificationEvent> GetAllEvents();

        EmailNotification AddNotification(EmailNotification notification);

        /// <summary>
        /// Overload that builds the notification from an address string and event type id; scope
        /// defaults to null.
        /// </summary>
        EmailNotification AddNotification(string emailAddresses, int eventType, string scope = null);

        string GetEventDescriptionForActivity(Activities activity);

        string GetEventDescriptionForEventType(int eventTypeId);
		
        EmailNotification GetNotification(int id);

        void UpdateNotification(EmailNotification notification);

		void DeleteNotification(int id);

        void DeleteAllNotifications();

        IEnumerable<EmailNotificationResult> SendNotifications(Activities activity, IEdaCase theCase, string messageBody);

        /// <summary>
        /// Both checks return success as a bool and pass back a message through replyMessage.
        /// </summary>
        bool SendTestEmail(EmailNotification notification, string server, int port, bool useTlsSsl, string userId, string passwordRaw, out string replyMessage);

        bool ValidateConfiguration(string server, int port, string userId, string passwordRaw, bool useTlsSsl, out string replyMessage);
    }


}
