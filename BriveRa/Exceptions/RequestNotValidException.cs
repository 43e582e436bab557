using System;
using System.Diagnostics.CodeAnalysis;

namespace BriveRa.Exceptions
{
	/// <summary>
	/// Exception lancé lorsque la requête n'est pas valide.
	/// </summary>
	[SuppressMessage("ReSharper", "StyleCop.SA1649", Justification = "Reviewed. Suppression is OK here.")]
	public class RequestNotValidException : Exception
    {
        /// <summary>
        /// Type de champ non valide.
        /// </summary>
        private RequestNotValidField _typeField;

        /// <summary>
        /// Item non valide.
        /// </summary>
        private int _item;

        /// <summary>
        /// Obtient le type du champ non valide.
        /// </summary>
        public RequestNotValidField TypeField => _typeField;

        /// <summary>
        /// Obtient l'item non valide.
        /// </summary>
        public int Item => _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestNotValidException" /> class.
        /// </summary>
        /// <param name="format">Format du message.</param>
        /// <param name="typeField">Type du champs non valide.</param>
        public RequestNotValidException(string format, RequestNotValidField typeField)
            : this(format, typeField, -1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestNotValidException" /> class.
        /// </summary>
        /// <param name="format">Format du message.</param>
        /// <param name="typeField">Type du champs non valide.</param>
        /// <param name="item">Val de l'item non valide.</param>
        public RequestNotValidException(string format, RequestNotValidField typeField, int item)
            : base(format)
        {
            _typeField = typeField;
            _item = item;
        }
    }
}
