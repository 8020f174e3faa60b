using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;

namespace CYTEVIO.Client.Shared.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Returns false for network, timeout and InvalidOperationException types and any of their
        /// subclasses, since "is" matches derived types. Every other exception returns true.
        /// </summary>
        public static bool Capture(Exception ex)
        {
            // if we are running an offline game, all these exceptions are Ok and should not be captured
            return !(
                ex is SocketException ||
                ex is WebSocketException ||
                ex is WebException ||
                ex is TimeoutException ||
                ex is InvalidOperationException ||
                ex is HttpRequestException
            );
        }
    }
}
