using System;
using System.Diagnostics.CodeAnalysis;

namespace BriveRa.Exceptions
{
    /// <summary>
    /// Exception de conversion d'une georeport request.
    /// </summary>
    [SuppressMessage("ReSharper", "StyleCop.SA1649", Justification = "Non considéré.")]
    public class GeoreportRequestConversionException : Exception
    {
        /// <summary>
        /// Identifiant de la requête.
        /// </summary>
        public readonly string RequestId;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoreportRequestConversionException" /> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="requestId">Identifiant de la requête.</param>
        public GeoreportRequestConversionException(string message, string requestId)
            : base(message)
        {
            RequestId = requestId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoreportRequestConversionException" /> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="requestId">Identifiant de la requête.</param>
        /// <param name="innerException">Inner exception.</param>
        public GeoreportRequestConversionException(string message, string requestId, Exception innerException)
            : base(message, innerException)
        {
            RequestId = requestId;
        }
    }
}
