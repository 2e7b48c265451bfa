using Activation;

namespace WALTR
{
    public static class UrlBuilder
    {
        /// <summary>
        /// Adds the UTM marks that tell the website which app and which activation state sent the
        /// user, before any fragment of the address.
        /// </summary>
        public static string AddUtmMarker(string url, ActivationStates activationState)
        {
            int fragmentStart = url.IndexOf('#');
            string fragment = fragmentStart < 0 ? string.Empty : url.Substring(fragmentStart);
            string address = fragmentStart < 0 ? url : url.Substring(0, fragmentStart);
            string separator = address.Contains("?") ? "&" : "?";
            return $"{address}{separator}utm_source=waltrpro_win&utm_medium=app&utm_content={activationState.ToString().ToLowerInvariant()}{fragment}";
        }
    }
}
