/*
 * Gathers static helpers: hashing, distance and map-crop arithmetic, stream and string utilities,
 * and the checks run on a report before it is sent. ValidateRequest and ValidatePhotoRequest
 * signal the first problem by throwing RequestNotValidException with a field group and an index
 * within it. ToGeoreportRequest then turns the sent post and the server's reply into a row for the
 * local table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralvaza.Open311.Models.Georeport;
using BriveRa.Common.Constants;
using BriveRa.Exceptions;
using BriveRa.Common.Properties;
using BriveRa.Common.Authentication.Google;
using Microsoft;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using BriveRa.Models;
using BriveRa.Models.Drawing;
using BriveRa.Models.Orm;
using Xamarin.Essentials;

namespace BriveRa.Utils
{
    public static class Tools
    {
        /// <summary>
        /// Hashes the UTF-8 bytes and writes each of the 20 hash bytes as two uppercase hex digits,
        /// giving a 40-character string.
        /// </summary>
        public static string ComputeSha1(string input)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var textBytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hash = sha1.ComputeHash(textBytes);

                var stringBuilder = new System.Text.StringBuilder();

                foreach (var @byte in hash)
                {
                    stringBuilder.Append(@byte.ToString("X2"));
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Converts kilometres to miles, divides by a 3960-mile Earth radius to get the arc in
        /// radians, then converts to degrees. For example, 111 km gives 68.97 miles, 0.01742 rad
        /// and about 0.998 degrees.
        /// </summary>
        public static double KilometersToLatitudeDegrees(double kilometers)
        {
            var earthRadius = 3960.0; // in miles
            var radiansToDegrees = 180.0 / System.Math.PI;

            return kilometers / 1.60934 / earthRadius * radiansToDegrees;
        }

        /// <summary>
        /// Works like the latitude case but uses the parallel's smaller radius, 3960 miles times
        /// cos(latitude). At 60 degrees the radius halves, so 111 km spans about 1.996 degrees;
        /// near the poles the cosine nears zero and the result grows without bound.
        /// </summary>
        public static double KilometersToLongitudeDegrees(double kilometers, double atLatitude)
        {
            var earthRadius = 3960.0; // in miles
            var radiansToDegrees = 180.0 / System.Math.PI;
            var degreesToRadians = System.Math.PI / 180.0;
            var radiansAtLatitude = atLatitude * degreesToRadians;
            var radiusAtLatitude = earthRadius * System.Math.Cos(radiansAtLatitude);

            return kilometers / 1.60934 / radiusAtLatitude * radiansToDegrees;
        }

        /// <summary>
        /// Turns a real-world span into pixels using the tile system's metres per pixel at that
        /// latitude and zoom, truncating each size. Width is capped first; a positive ratio then
        /// sets height to width / ratio, and the height cap comes last, so it can break the ratio.
        /// Example: a 1000x800 map at 2 m/px and 1500 m across gives 750 px wide, ratio 1.5 gives
        /// 500 px high, and centring gives x 125, y 150.
        /// </summary>
        public static Rectangle CalculateScreenshotCropRectangle(int mapWidth, int mapHeight, double latitude, int zoom, double metersLeftToRight, double metersTopToBottom, float ratio = 0f)
        {
            var mapResolution = Microsoft.MapPoint.TileSystem.GroundResolution(latitude, zoom);
            var cropWidth = (int)(metersLeftToRight / mapResolution);

            var cropHeight = (int)(metersTopToBottom / mapResolution);

            if (cropWidth > mapWidth)
            {
                cropWidth = mapWidth;
            }

            if (ratio > 0)
            {
                cropHeight = (int)(cropWidth / ratio);
            }

            if (cropHeight > mapHeight)
            {
                cropHeight = mapHeight;
            }

            var centerX = mapWidth / 2;
            var centerY = mapHeight / 2;
            var cropX = centerX - cropWidth / 2;
            var cropY = centerY - cropHeight / 2;

            return new Rectangle(cropX, cropY, cropWidth, cropHeight);
        }

        public static byte[] ReadFully(Stream input)
        {
            // Rewinding means a stream that was already read is copied from its start; the stream
            // must be seekable.
            input.Position = 0;

            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise the first char is upper-cased and
        /// the rest lower-cased in the current culture, so "hELLO wORLD" becomes "Hello world".
        /// </summary>
        public static string UppercaseFirst(this string s)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.
            return char.ToUpper(s[0]) + s.Substring(1).ToLower();
        }

        public static bool IsEmailAddressValid(string emailaddress)
        {
            // The local part is a quoted string or unquoted characters with no leading, trailing
            // or doubled dot, which the lookbehinds enforce. After the @ come a letter or digit,
            // more word characters, dots or hyphens, another letter or digit, then a dot and at
            // least two letters. Matching ignores case.
            string MatchEmailPattern =
@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|"
+ @"([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)"
+ @"@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";

            Regex rx = new Regex(MatchEmailPattern, RegexOptions.IgnoreCase);
            return rx.IsMatch(emailaddress);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws, so one call reports only one
        /// problem: description, names, required email, email format, required phone, then required
        /// custom fields. The email format is checked whenever an email is given, even if the
        /// service does not require one.
        /// </summary>
        public static void ValidateRequest(Open311Service selectedService, GeoreportRequestServicePost request)
        {
            if (string.IsNullOrWhiteSpace(request.description))
            {
                throw new RequestNotValidException(string.Format(Resources.YouMustFillFieldMessage, Resources.TheDescription),
                   RequestNotValidField.Description);
            }

            // If one of the name fields is empty.
            if (string.IsNullOrWhiteSpace(request.first_name) || string.IsNullOrWhiteSpace(request.last_name))
            {
                // A missing first or last name fails only when the service sets RequiresName, and
                // the error is reported with index 0.
                if (selectedService.Options.HasFlag(Open311ServiceOption.RequiresName))
                {
                    throw new RequestNotValidException(string.Format(Resources.YouMustFillFieldMessage, Resources.YourFirstAndLastName),
                       RequestNotValidField.PersonalInformations, 0);
                }
            }

            if (selectedService.Options.HasFlag(Open311ServiceOption.RequiresEmail) && string.IsNullOrWhiteSpace(request.email))
            {
                throw new RequestNotValidException(string.Format(Resources.YouMustFillFieldMessage, Resources.YourEmailAddress),
                    RequestNotValidField.PersonalInformations, (int)RequiredCustomInformationsIndex.Email);
            }

            if (!string.IsNullOrWhiteSpace(request.email) && !IsEmailAddressValid(request.email))
            {
                throw new RequestNotValidException(string.Format(Resources.InvalidMessage, Resources.YourEmailAddress.UppercaseFirst()),
                      RequestNotValidField.PersonalInformations, (int)RequiredCustomInformationsIndex.Email);
            }

            if (string.IsNullOrWhiteSpace(request.phone) && selectedService.Options.HasFlag(Open311ServiceOption.RequiresPhoneNumber))
            {
                throw new RequestNotValidException(string.Format(Resources.YouMustFillFieldMessage, Resources.YourPhoneNumber),
                            RequestNotValidField.PersonalInformations, (int)RequiredCustomInformationsIndex.Phone);
            }

            var attributesIndex = 0;
            // request.attributes must follow the order of selectedService.Attributes and reach at
            // least the last required entry, or the lookup throws an index exception.
            foreach (var item in selectedService.Attributes)
            {
                if (item.Required)
                {
                    if (string.IsNullOrWhiteSpace(request.attributes[attributesIndex].Value))
                    {
                        throw new RequestNotValidException(string.Format(Resources.YouMustFillFieldMessage, "'" + item.Description +"'"),
                             RequestNotValidField.CustomField, attributesIndex);
                    }
                }

                // The index advances for optional fields too, so it always equals the field's
                // position. With attributes [optional, required] and a blank second answer, the
                // error carries index 1.
                attributesIndex++;
            }
        }

        public static void ValidatePhotoRequest(Open311Service selectedService,  List<byte[]> listPhotos)
        {
            if (selectedService.Options.HasFlag(Open311ServiceOption.RequiresAttachment))
            {
                // A null list and an empty list both count as no photo.
                if (listPhotos == null || listPhotos.Count == 0)
                {
                    throw new RequestNotValidException(Resources.YouMustAddPhoto,
                        RequestNotValidField.Photos);
                }
            }
        }




        /// <summary>
        /// Coordinates are parsed with the invariant culture, so lat and Long must use a dot as the
        /// decimal point or float.Parse throws. Both statuses start as open, both timestamps come
        /// from separate local DateTime.Now calls, and service_notice fills both ServiceNotice and
        /// StatusNotes. Id stays 0 for SQLite to assign on insert.
        /// </summary>
        public static GeoreportRequest ToGeoreportRequest(GeoreportRequestServicePost georeportRequestServicePost, GeoreportResponseServicePostRequest georeportResponseServicePostRequest, Open311Service service,  string requestIcon)
        {
            return new GeoreportRequest
            {
                Address = georeportRequestServicePost.address_string,
                Category = service.Group,
                DetailedStatus = GeoreportRequestStatusDetailedDTO.open,
                Icon = requestIcon,
                Description = georeportRequestServicePost.description,
                Latitude = float.Parse(georeportRequestServicePost.lat, System.Globalization.CultureInfo.InvariantCulture),
                Locale = System.Globalization.CultureInfo.CurrentCulture.ToString(),
                Longitude = float.Parse(georeportRequestServicePost.Long, System.Globalization.CultureInfo.InvariantCulture),
                RequestedDatetime = DateTime.Now,
                UpdatedDatetime = DateTime.Now,
                ServiceCode = georeportRequestServicePost.service_code,
                ServiceName = service.ServiceName,
                ServiceNotice = georeportResponseServicePostRequest.service_notice,
                ServiceRequestId = georeportResponseServicePostRequest.service_request_id,
                StatusNotes = georeportResponseServicePostRequest.service_notice,
                Status = GeoreportRequestStatusDTO.open,
                Tenant = georeportRequestServicePost.tenant
            };
        }
    }
}
