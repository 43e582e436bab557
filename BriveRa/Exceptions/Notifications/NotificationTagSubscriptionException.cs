using System;

namespace BriveRa.Exceptions.Notifications
{
	/// <summary>
	/// Exception levée lors d'une erreur d'inscription à un tag.
	/// </summary>
	public class NotificationTagSubscriptionException : Exception
	{
		/// <summary>
		/// Initialisation de l'exception.
		/// </summary>
		/// <param name="message">Message de l'exception.</param>
		public NotificationTagSubscriptionException(string message)
			: base(message)
		{
		}
	}
}
