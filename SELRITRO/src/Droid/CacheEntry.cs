/*
 * Holds one stored HTTP response, meaning its status code, description, headers and body bytes,
 * along with its cache key, storage time and optional expiry.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SELRITRO.Droid
{
    public class CacheEntry
    {
        public CacheKey Key { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime DateStored { get; set; }
        public byte[] ResponseBytes { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public List<Tuple<string, string>> Headers { get; set; }
        public bool FlagRemove { get; set; }
    }
}
