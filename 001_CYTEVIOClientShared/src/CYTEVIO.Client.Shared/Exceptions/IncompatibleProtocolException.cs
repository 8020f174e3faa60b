/*
 * Declares an exception with only a parameterless constructor, carrying no message or extra data.
 */
using System;

namespace CYTEVIO.Client.Shared.Exceptions
{
    public class IncompatibleProtocolException : Exception
    {
        public IncompatibleProtocolException()
        {
        }
    }
}
