using System;
using System.Collections.Generic;
using System.Linq;
using Ralvaza.Open311.Models;
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Exceptions;
using BriveRa.Extensions;
using BriveRa.Models;
using BriveRa.Models.Orm;

namespace BriveRa.Extensions
{
	/// <summary>
	/// Extensions concernant les types Open311 et Georeport.
	/// </summary>
	public static class GeoreportConversionExtensions
	{
		/// <summary>
		/// Conversion d'une string vers un LocalizedStringDTO.
		/// </summary>
		/// <param name="data">La string à convertir.</param>
		/// <param name="locale">Locale.</param>
		/// <returns>Valeur convertie en LocalizedStringDTO.</returns>
		public static LocalizedStringDTO ToLocalizedStringDTO(this string data, string locale)
		{
			return new LocalizedStringDTO(locale, data);
		}

		/// <summary>
		/// Conversion d'un GeoreportResponseAttributeValue vers un Open311ServiceAttributeValue.
		/// </summary>
		/// <param name="val">Valeur à convertir.</param>
		/// <returns>Valeur convertie en Open311ServiceAttributeValue.</returns>
		public static Open311ServiceAttributeValue ToOpen311ServiceAttributeValue(this GeoreportResponseAttributeValue val)
		{
			return new Open311ServiceAttributeValue(val.key, val.name);
		}

		/// <summary>
		/// Conversion d'une liste de GeoreportResponseAttributeValue vers une liste de Open311ServiceAttributeValue.
		/// </summary>
		/// <param name="values">Valeur à convertir.</param>
		/// <returns>Valeur convertie en Open311ServiceAttributeValue.</returns>
		public static List<Open311ServiceAttributeValue> ToOpen311ServiceAttributeValueList(this IList<GeoreportResponseAttributeValue> values)
		{
			// If values is null, this throws ArgumentNullException from Select. A definition
			// without values therefore fails to convert.
			return values.Select(v => v.ToOpen311ServiceAttributeValue()).ToList();
		}

		/// <summary>
		/// Conversion d'un GeoreportResponseService vers un Open311Service.
		/// </summary>
		/// <param name="service">Valeur à convertir.</param>
		/// <returns>Valeur convertie en Open311Service.</returns>
		public static Open311Service ToOpen311Service(this GeoreportResponseService service)
		{
			return new Open311Service
			{
				Description = service.description,
				Group = service.group,
				GroupIcon = service.group_icon,
				Keywords = service.keywords,
				Metadata = service.metadata,
				Options = (Open311ServiceOption)service.options,
				ServiceCode = service.service_code,
				ServiceName = service.service_name,
				Type = (Open311ServiceType)service.type
			};
		}

		/// <summary>
		/// Conversion d'un GeoreportResponseAttributeDefinition vers un Open311ServiceAttributeDefinition.
		/// </summary>
		/// <param name="attribute">Valeur à convertir.</param>
		/// <returns>Valeur convertie en Open311ServiceAttributeDefinition.</returns>
		public static Open311ServiceAttributeDefinition ToOpen311ServiceAttributeDefinition(this GeoreportResponseAttributeDefinition attribute)
		{
			return new Open311ServiceAttributeDefinition
			{
				Code = attribute.code,
				Datatype = attribute.datatype.ToOpen311ServiceAttributeType(),
				DatatypeDescription = attribute.datatype_description,
				Description = attribute.description,
				Order = attribute.order,
				Required = attribute.required,
				Values = attribute.values.ToOpen311ServiceAttributeValueList(),
				Variable = attribute.variable
			};
		}

		/// <summary>
		/// Conversion d'un GeoreportAttributeType vers un Open311ServiceAttributeType.
		/// </summary>
		/// <param name="type">Valeur à convertir.</param>
		/// <returns>Valeur convertie en Open311ServiceAttributeType.</returns>
		public static Open311ServiceAttributeType ToOpen311ServiceAttributeType(this GeoreportAttributeType type)
		{
			switch (type)
			{
				case GeoreportAttributeType.String:
					return Open311ServiceAttributeType.String;
				case GeoreportAttributeType.number:
					return Open311ServiceAttributeType.Number;
				case GeoreportAttributeType.datetime:
					return Open311ServiceAttributeType.Datetime;
				case GeoreportAttributeType.text:
					return Open311ServiceAttributeType.Text;
				case GeoreportAttributeType.singlevaluelist:
					return Open311ServiceAttributeType.Singlevaluelist;
				case GeoreportAttributeType.multivaluelist:
					return Open311ServiceAttributeType.Multivaluelist;
				default:
					// Any new GeoreportAttributeType member must be added here, or converting it
					// will throw.
					throw new ArgumentException($"Impossible de convertir GeoreportAttributeType en Open311ServiceAttributeType pour la valeur {type}.");
			}
		}

        private static GeoreportRequestStatusDetailedDTO ToGeoreportRequestStatusDetailedDTO(this GeoreportRequestStatusDetailed statusDetailed)
        {
            switch (statusDetailed)
            {
                // Validée
                case GeoreportRequestStatusDetailed.Validated: return GeoreportRequestStatusDetailedDTO.Validated;
                // Travaux programmés
                case GeoreportRequestStatusDetailed.WorkInSchedule: return GeoreportRequestStatusDetailedDTO.WorkInSchedule;
                // Travaux en cours
                case GeoreportRequestStatusDetailed.WorkInProgress: return GeoreportRequestStatusDetailedDTO.WorkInProgress;
                // Erreur d'affectation
                case GeoreportRequestStatusDetailed.AffectationError: return GeoreportRequestStatusDetailedDTO.AffectationError;
                // Traitement en cours
                case GeoreportRequestStatusDetailed.ProcessValidationInProgress: return GeoreportRequestStatusDetailedDTO.ProcessValidationInProgress;
                // Hors périmètre
                case GeoreportRequestStatusDetailed.OutOfRange: return GeoreportRequestStatusDetailedDTO.OutOfRange;
                // Travaux réalisés
                case GeoreportRequestStatusDetailed.WorkPerformed: return GeoreportRequestStatusDetailedDTO.WorkPerformed;
                // Travaux réceptionnement
                case GeoreportRequestStatusDetailed.WorkReceipt: return GeoreportRequestStatusDetailedDTO.WorkReceipt;
                // Service fait constaté
                case GeoreportRequestStatusDetailed.ServiceDoneNoted: return GeoreportRequestStatusDetailedDTO.ServiceDoneNoted;
                // Rejetée
                case GeoreportRequestStatusDetailed.REJECTED: return GeoreportRequestStatusDetailedDTO.Rejected;
                // Refusée
                case GeoreportRequestStatusDetailed.Refused: return GeoreportRequestStatusDetailedDTO.Refused;
                // This throws on any unmapped value, including a default or new enum member.
                default: throw new InvalidCastException("detailed_status");
            }
        }

        private static GeoreportRequestStatusDTO ToGeoreportRequestStatusDTO(this GeoreportRequestStatus georeportRequestStatus)
        {
            switch (georeportRequestStatus)
            {
                // The server's Open status maps to the app's Pending status.
                case GeoreportRequestStatus.open: return GeoreportRequestStatusDTO.Pending;
                case GeoreportRequestStatus.closed: return GeoreportRequestStatusDTO.Closed;
            }

            throw new InvalidCastException($"Erreur lors du cast de la variable {nameof(georeportRequestStatus)} de type {typeof(GeoreportRequestStatus)} en {typeof(GeoreportRequestStatusDTO)}.");
        }

        /// <summary>
        /// Convertir un GeoreportResponseServiceRequest en GeoreportRequest.
        /// </summary>
        /// <param name="r">Le GeoreportResponseServiceRequest à convertir.</param>
        /// <param name="tenant">Le tenant GeoreportManager à utiliser pour récupérer les données.</param>
        /// <param name="categories">Les catégories associées à la réponse (si besoin de l'icône de la catégorie).</param>
        /// <exception cref="GeoreportRequestConversionException">Erreur lors de la conversion.</exception>
        /// <returns>Tâche retournant un GeoreportRequest.</returns>
        public static GeoreportRequest ToGeoreportRequest(this GeoreportResponseServiceRequest r, string tenant, Dictionary<string, Open311Category> categories)
        {
            var icon = "new_query"; // Default question mark icon.
            var name = r.service_name; // Store service name.
            var requestServiceName = string.Empty; // Store served request service name
            // An unknown service code keeps the question-mark icon and the server's service name.
            if (categories.ContainsKey(r.service_code))
            {
                icon = categories[r.service_code].Icon; // Override default question mark icon.
                name = categories[r.service_code].Name; // Override service name.
                // If the category is missing the service, or Services is null, the result is null.
                // That falls back to r.service_name below.
                requestServiceName = categories[r.service_code].Services?.FirstOrDefault(t => t.ServiceCode == r.service_code)?.ServiceName;
            }

            // Any failure inside is wrapped with the request id, including a null requested or
            // updated date via .Value, unparsable coordinates, missing extended_attributes or an
            // unmapped status. A missing expected date, which is optional, stays default.
            try
            {
                var geoReportRequest = new GeoreportRequest
                {
                    ServiceRequestId = r.service_request_id,
                    Status = r.status.ToGeoreportRequestStatusDTO(),
                    StatusNotes = r.status_notes,
                    ServiceNotice = r.service_notice,
                    // We might need to check if the service is present,
                    // if it succeed it's not generic, so we keep the service name
                    // Otherwise we keep the request value.
                    ServiceName = string.IsNullOrWhiteSpace(requestServiceName)
                        ? r.service_name
                        : requestServiceName,
                    ServiceCode = r.service_code,
                    Description = r.description,
                    AgencyResponsible = r.agency_responsible,
                    RequestedDatetime = r.requested_datetime.Value.ToLocalTime(),
                    UpdatedDatetime = r.updated_datetime.Value.ToLocalTime(),
                    ExpectedDatetime = r.expected_datetime?.ToLocalTime() ?? default(DateTime),
                    Address = r.address,
                    Locale = r.locale,
                    Latitude = float.Parse(r.lat, System.Globalization.CultureInfo.InvariantCulture),
                    Longitude = float.Parse(r.Long, System.Globalization.CultureInfo.InvariantCulture),
                    Icon = icon,
                    Category = name,
                    Tenant = tenant,
                    ExternalId = r.extended_attributes.external_id,
                    IsLocal = false,
                    FollowersCount = r.extended_attributes.followers_count,
                    Followed = r.extended_attributes.followed,
                    IsCreator = r.extended_attributes.is_creator,
                };

                // Nullable value attribution.
                if (r.extended_attributes?.DetailedStatus != null)
                {
                    // Only the first detailed status is kept.
                    geoReportRequest.DetailedStatus = r.extended_attributes.DetailedStatus.FirstOrDefault().ToGeoreportRequestStatusDetailedDTO();
                }

                geoReportRequest.PhotosUrls.AddRange(r.extended_attributes.media_urls);

                return geoReportRequest;
            }
            catch (Exception e)
            {
                throw new GeoreportRequestConversionException($"Erreur lors de la conversion d'un GeoreportResponseServiceRequest en GeoreportRequest ({r.service_request_id})", r.service_request_id, e);
            }
        }
    }
}
