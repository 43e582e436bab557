/*
 * Checks Tools.ValidateRequest and Tools.ValidatePhotoRequest against services built with chosen
 * option flags. Each invalid case expects a RequestNotValidException naming the field, the index
 * of the item that failed, and the French message. Only the first failing check is reported, so
 * each row breaks one rule on an otherwise valid post.
 */
using System.Collections.Generic;
using BriveRa.Exceptions;
using BriveRa.Models;
using BriveRa.Utils;
using Ralvaza.Open311.Models.Georeport;
using Xunit;

namespace BriveRa.Tests.Core
{
    public class ValidationTests
    {
        /// <summary>
        /// Attribute "a" ("Couleur") is optional and "b" ("Taille") is required, so only "b" can
        /// fail the custom-field check.
        /// </summary>
        private static Open311Service Service(Open311ServiceOption options) => new Open311Service
        {
            Options = options,
            Attributes = new List<Open311ServiceAttributeDefinition>
            {
                new Open311ServiceAttributeDefinition { Code = "a", Description = "Couleur", Required = false },
                new Open311ServiceAttributeDefinition { Code = "b", Description = "Taille", Required = true }
            }
        };

        /// <summary>
        /// The defaults pass every check; each Invalid row overrides one argument. Attribute "a" is
        /// left empty, which is accepted because it is optional.
        /// </summary>
        private static GeoreportRequestServicePost Post(string description = "trou", string first = "Jean", string last = "Dupont", string email = null, string phone = null, string b = "grand")
        {
            var post = new GeoreportRequestServicePost { description = description, first_name = first, last_name = last, email = email, phone = phone };
            post.attributes.Add(new KeyValuePair<string, string>("a", ""));
            post.attributes.Add(new KeyValuePair<string, string>("b", b));
            return post;
        }

        /// <summary>
        /// Each row lists options, post, expected field, item index and message. The index is -1
        /// for the description, 0 for the name, 2 for e-mail, 3 for phone and 1 for attribute "b",
        /// its position in the attribute list.
        /// </summary>
        public static IEnumerable<object[]> Invalid => new[]
        {
            new object[] { Open311ServiceOption.RequiresName, Post(description: " "), RequestNotValidField.Description, -1, "Vous devez renseigner la description." },
            new object[] { Open311ServiceOption.RequiresName, Post(last: ""), RequestNotValidField.PersonalInformations, 0, "Vous devez renseigner vos nom et prénom." },
            new object[] { Open311ServiceOption.RequiresEmail, Post(), RequestNotValidField.PersonalInformations, 2, "Vous devez renseigner votre adresse e-mail." },
            new object[] { (Open311ServiceOption)0, Post(email: "jean@@x"), RequestNotValidField.PersonalInformations, 2, "Votre adresse e-mail n'est pas valide." },
            new object[] { Open311ServiceOption.RequiresPhoneNumber, Post(email: "jean@brive.fr"), RequestNotValidField.PersonalInformations, 3, "Vous devez renseigner votre numéro de téléphone." },
            new object[] { (Open311ServiceOption)0, Post(b: ""), RequestNotValidField.CustomField, 1, "Vous devez renseigner 'Taille'." },
        };

        [Theory]
        [MemberData(nameof(Invalid))]
        public void ValidateRequest_ReportsTheFieldAndIndexOfTheFirstFault(Open311ServiceOption options, GeoreportRequestServicePost post, RequestNotValidField field, int item, string message)
        {
            // Throwing is the only way validation fails; a valid post returns normally.
            var e = Assert.Throws<RequestNotValidException>(() => Tools.ValidateRequest(Service(options), post));

            Assert.Equal((field, item, message), (e.TypeField, e.Item, e.Message));
        }

        [Fact]
        public void ValidateRequest_AcceptsACompleteRequestAndNamesOnlyWhenAsked()
        {
            var all = Open311ServiceOption.RequiresName | Open311ServiceOption.RequiresEmail | Open311ServiceOption.RequiresPhoneNumber;
            Tools.ValidateRequest(Service(all), Post(email: "jean.dupont@brive.fr", phone: "0555000000"));
            // With no options, first and last names may both be null.
            Tools.ValidateRequest(Service(0), Post(first: null, last: null));
        }

        [Fact]
        public void ValidatePhotoRequest_WantsAPhotoOnlyWhenTheServiceRequiresOne()
        {
            // RequiresAttachment with an empty list fails on the Photos field.
            var e = Assert.Throws<RequestNotValidException>(() => Tools.ValidatePhotoRequest(Service(Open311ServiceOption.RequiresAttachment), new List<byte[]>()));
            Assert.Equal(RequestNotValidField.Photos, e.TypeField);
            // A Media service given null photos is also refused.
            Assert.Throws<RequestNotValidException>(() => Tools.ValidatePhotoRequest(Service(Open311ServiceOption.Media), null));
            Tools.ValidatePhotoRequest(Service(Open311ServiceOption.RequiresAttachment), new List<byte[]> { new byte[1] });
            // A service that requires neither attachment nor media accepts null photos.
            Tools.ValidatePhotoRequest(Service(Open311ServiceOption.RequiresEmail), null);
        }
    }
}
