/*
 * Shared static values used across the namespace: byte and integer codes, a certificate thumbprint
 * and subject string, an analytics id and several web link strings.
 */
namespace GalriVel
{
    public static class Global
    {
        public static byte EmailProviderId = 4;
        public static byte User = 1;
        public static byte Admin = 2;
        public static int MigStepsPerTimeEpoch = 500;

        /// <summary>
        /// Unlike the readonly strings below, these two and the codes above are plain static
        /// fields, so any code can reassign them at run time.
        /// </summary>
        public static string Thumbprint = "AD9AE61DFB5690A15B01B0C65BCDDD19ECF0EB48";
        public static string Subject = "CN=*.service.example, OU=Domain Control Validated";

        public static readonly string GaTrackingId = "YOUR_GA_TRACKING_ID";

        public static readonly string ObbeTecSupportLink = "http://wellness.example/revive";

        public static readonly string LearnMoreLink = "http://wellness.example";

        public static readonly string LearnMoreScale = "http://wellness.example";

        public static readonly string ObbeTecStartLink = "http://wellness.example";
    }
}
