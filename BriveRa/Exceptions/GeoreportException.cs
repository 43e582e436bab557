using System;
using System.Diagnostics.CodeAnalysis;

namespace BriveRa.Exceptions
{
	/// <summary>
	/// Exception concernant Open311 et Georeport.
	/// </summary>
	[SuppressMessage("ReSharper", "StyleCop.SA1649")]
	public class GeoreportException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GeoreportException" /> class.
		/// </summary>
		/// <param name="message">Message d'exception.</param>
		public GeoreportException(string message)
			: base(message)
		{
		}
	}
}
