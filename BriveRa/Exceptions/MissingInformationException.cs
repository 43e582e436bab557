using System;
using System.Diagnostics.CodeAnalysis;

namespace BriveRa.Exceptions
{
	/// <summary>
	/// Exception concernant la création d'une requête lorsque des informations sont manquantes.
	/// </summary>
	[SuppressMessage("ReSharper", "StyleCop.SA1649", Justification = "Reviewed. Suppression is OK here.")]
	public class MissingInformationException : Exception
	{
		/// <summary>
		/// Nom de l'information.
		/// </summary>
		public string InformationName { get; }

		/// <summary>
		/// Information concerne un service spécifique.
		/// </summary>
		public bool IsSpecific { get; set; }

		/// <summary>
		/// Représente la présence d'un message d'exception.
		/// </summary>
		public bool HasMessage { get; }

		/// <summary>
		/// Constructeur simple : le nom de l'information est aussi le message d'exception.
		/// </summary>
		/// <param name="informationName">Nom de l'information.</param>
		public MissingInformationException(string informationName)
			: base(informationName)
		{
			this.InformationName = informationName;
		}

		/// <summary>
		/// Constructeur qui contient un message d'exception.
		/// </summary>
		/// <param name="informationName">Nom de l'information.</param>
		/// <param name="message">Message d'exception.</param>
		/// <param name="isSpecific">Information concerne un service spécifique (Optionnel - False par défaut).</param>
		public MissingInformationException(string informationName, string message, bool isSpecific = false) 
			: base(message)
		{
			this.HasMessage = true;
			this.InformationName = informationName;
			this.IsSpecific = isSpecific;
		}
	}
}
