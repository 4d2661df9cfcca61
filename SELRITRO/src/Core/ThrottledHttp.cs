/*
 * Caps how many HTTP GET requests run at once, using a semaphore sized at construction. Get blocks
 * the calling thread until a slot is free, starts an asynchronous request, then blocks until the
 * response arrives and returns its stream. The slot is given back once the response task finishes
 * or when the request cannot be started.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace SELRITRO.Core
{
    public class ThrottledHttp
    {
        /// <summary>
        /// Starts full, with maxConcurrent free slots.
        /// </summary>
        private readonly Semaphore throttle;

        public ThrottledHttp(int maxConcurrent)
        {
            throttle = new Semaphore(maxConcurrent, maxConcurrent);
        }

        public Stream Get(Uri uri)
        {
            // Waits with no timeout, so callers beyond the limit block until another request frees
            // its slot.
            throttle.WaitOne();

            Task<WebResponse> fromAsync;
            try
            {
                var http = WebRequest.Create(uri);

#pragma warning disable 612
                fromAsync = Task<WebResponse>.Factory.FromAsync(http.BeginGetResponse, http.EndGetResponse, null);
#pragma warning restore 612
            }
            catch
            {
                // A request that cannot start gives its slot back.
                throttle.Release();
                throw;
            }
            
            var mapToStream = fromAsync.ContinueWith(task =>
            {
                // Released before reading Result, so a faulted request still frees its slot. The
                // slot is freed when the response arrives, not when the returned stream is read or
                // closed.
                throttle.Release();
                WebResponse response = task.Result;
                return response.GetResponseStream();
            });

            // Blocks the caller; a request failure surfaces here as an AggregateException.
            return mapToStream.Result;
        }
    }
}
