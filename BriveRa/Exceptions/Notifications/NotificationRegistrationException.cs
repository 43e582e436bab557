using System;

namespace BriveRa.Exceptions.Notifications
{
	/// <summary>
	/// Exception lors de l'enregistrement d'un device côtés serveur de notifications.
	/// </summary>
	public class NotificationRegistrationException : Exception
	{
		public NotificationRegistrationException(string message)
			: base(message)
		{
		}
	}
}
