/*
 * French user-facing texts as constants. The validation messages are composite format strings
 * whose {0} takes one of the field phrases. For example, string.Format(YouMustFillFieldMessage,
 * TheDescription) gives "Vous devez renseigner la description."
 */
namespace BriveRa.Common.Properties
{
    /// <summary>
    /// Texts of the core: validation messages, and the terms of service and privacy policy as
    /// HTML format strings ({0} = city name, {1} = DPO e-mail).
    /// </summary>
    public static class Resources
    {
        public const string YouMustFillFieldMessage = "Vous devez renseigner {0}.";

        public const string InvalidMessage = "{0} n'est pas valide.";

        public const string TheDescription = "la description";

        public const string YourFirstAndLastName = "vos nom et prénom";

        public const string YourEmailAddress = "votre adresse e-mail";

        public const string YourPhoneNumber = "votre numéro de téléphone";

        public const string YouMustAddPhoto = "Vous devez ajouter au moins une photo.";

        /// <summary>
        /// Format this with string.Format(TermsOfServiceHtmlContent, cityName, dpoEmail). {0}
        /// appears twice, and {1} is both the mailto target and the link text. The HTML holds no
        /// literal braces, so formatting does not throw; any brace added to it must be doubled.
        /// </summary>
        public const string TermsOfServiceHtmlContent =
            "<html><body><h1>Conditions générales d'utilisation</h1>"
            + "<p>Cette application permet de signaler à la ville de {0} un problème sur l'espace public : catégorie, description, lieu, photos et, si vous le souhaitez, vos coordonnées.</p>"
            + "<p>Les signalements sont transmis aux services de la ville de {0}, qui les traitent et vous tiennent informé de leur suivi. Ils ne doivent contenir ni propos injurieux ni données personnelles de tiers.</p>"
            + "<p>Pour toute question sur vos données personnelles : <a href=\"mailto:{1}\">{1}</a>.</p>"
            + "</body></html>";

        /// <summary>
        /// This takes the same two arguments as TermsOfServiceHtmlContent, city name first and then
        /// the DPO e-mail, which fills both the mailto target and the link text.
        /// </summary>
        public const string PrivacyPolicyHtmlContent =
            "<html><body><h1>Politique de confidentialité</h1>"
            + "<p>La ville de {0} traite les données de vos signalements (description, lieu, photos) et, si vous les donnez, vos nom, adresse e-mail et numéro de téléphone, afin de traiter les signalements et de vous en informer.</p>"
            + "<p>Ces données ne servent qu'à cette fin et ne sont communiquées qu'aux services chargés du traitement.</p>"
            + "<p>Vous pouvez exercer vos droits d'accès, de rectification et d'effacement auprès du délégué à la protection des données : <a href=\"mailto:{1}\">{1}</a>.</p>"
            + "</body></html>";
    }
}
