using System;

namespace BriveRa.Exceptions
{
	/// <summary>
	/// Exception concernant une GeoreportRequest introuvable.
	/// </summary>
	public class GeoreportRequestNotFoundException : Exception
	{
		/// <summary>
		/// Gets or sets l' identifiant.
		/// </summary>
		public string RequestId { get; internal set; }

		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="requestId">identifiant de la requête.</param>
		public GeoreportRequestNotFoundException(string requestId)
			: base($"Request with id \"{requestId}\" not found")
		{
			this.RequestId = requestId;
		}
	}
}
