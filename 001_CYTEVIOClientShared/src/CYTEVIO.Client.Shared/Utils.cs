/*
 * Small helpers: one joins an exception's whole chain of messages, and a pair writes any object to
 * a file as JSON text and reads it back with Newtonsoft.Json.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace CYTEVIO.Client.Shared
{
    public static class Utils
    {
        public static string GetExceptionMessage(Exception exception)
        {
            // Recurses down InnerException and joins the messages with spaces; e.g. outer "A"
            // wrapping "B" gives "A B".
            return exception.InnerException == null ? exception.Message : exception.Message + " " + GetExceptionMessage(exception.InnerException);
        }

        public static void WriteToBinaryFile<T>(string filePath, T objectToWrite, bool append = false)
        {
            using (var writer = new StreamWriter(filePath, append))
            {
                writer.Write(JsonConvert.SerializeObject(objectToWrite));
            }
        }

        public static T ReadFromBinaryFile<T>(string filePath)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
        }
    }
}
