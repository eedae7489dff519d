/*
 * Declares storage for email notifications: add, fetch, update and delete by integer id, list
 * events and display data, and look up addresses or event descriptions from an activity.
 */
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

using System.Collections.Generic;


namespace IXVARO.EdaRepository.Management
{
	public interface IEmailNotificationRepository
	{
		/// <summary>
		/// Returns an EmailNotification, so callers work with the returned object after adding.
		/// </summary>
		EmailNotification AddNotification(EmailNotification notification);

		void DeleteAllNotifications();

		/// <summary>
		/// Deletes the notification from the database
		/// </summary>
		/// <param name="id">The notification ID to delete</param>
		void DeleteNotification(int id);

		ICollection<EmailNotificationEvent> GetAllEvents();

		ICollection<EmailNotificationDisplayData> GetAllNotifications();

		ICollection<string> GetEmailAddressesByActivityAndScope(Activities activity, string scope);

		string GetEventDescriptionForActivity(Activities activity);

		string GetEventDescriptionForEventType(int eventTypeId);

		EmailNotification GetNotification(int id);

		void UpdateNotification(EmailNotification notification);
	}
}
