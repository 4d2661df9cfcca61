/*
 * Identifies a cached response by request URI and user agent; two keys are equal only when both
 * strings match exactly.
 */
namespace SELRITRO.Droid
{
    public class CacheKey
    {
        public CacheKey(string requestUri, string userAgent)
        {
            AbsoluteUri = requestUri;
            UserAgent = userAgent;
        }

        public string AbsoluteUri { get; set; }
        public string UserAgent { get; set; }

        public override bool Equals(object obj)
        {
            var key = obj as CacheKey;
            if (key != null)
                return key.AbsoluteUri == AbsoluteUri && key.UserAgent == UserAgent;
            else
                return false;
        }
        public override int GetHashCode()
        {
            // Equal keys concatenate to the same string, so their hashes agree; different pairs
            // may still share a hash.
            return (AbsoluteUri + UserAgent).GetHashCode();
        }
    }
}
