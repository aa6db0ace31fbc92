/*
 * Emulates a binary network connection by matching the text of an outgoing request against canned
 * cases and returning fixed JSON replies. GetResponseData decodes the header bytes and the
 * payload, taken from either the byte array or the stream, and tests them against an ordered
 * series of substring checks. The first matching check sets the status and upload progress on the
 * inherited _reply and returns its reply. A request that matches no check ends as a server error.
 */
using System.IO;
using System.Text;
using System.Threading;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;
using Zenralix.Interfaces.Components.Globals.Statuses;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection
{
    /// <summary>
    /// Test implementation of NetBinaryConnection for emulating responses
    /// </summary>
    public class NetBinaryConnectionFake : NetBinaryConnection
    {
        /// <summary>
        /// Initializes a new instance of NetBinaryConnectionFake.
        /// </summary>
        /// <param name="internetConnectionChecker">The internet connection checker instance.</param>
        public NetBinaryConnectionFake(IInternetConnectionChecker internetConnectionChecker) : base(internetConnectionChecker)
        {
        }

        /// <summary>
        /// Emulates server responses based on request headers and content.
        /// </summary>
        /// <returns>A string containing the emulated response.</returns>
        protected override string GetResponseData()
        {
            // Simulate network delay
            Thread.Sleep(50);
            // Success is the default, and only the error branches below overwrite it, so a matched
            // upload case keeps it.
            _reply.Status = NetOperation.Success;

            // The header is treated as JSON text, and the checks look for exact substrings such as
            // "cmd":"files/create" with no spaces. Differently formatted JSON will not match.
            string headerText = string.Empty;
            if (this.Body != null)
            {
                headerText = Encoding.UTF8.GetString(this.Body);
            }

            string content = string.Empty;
            // The byte array takes priority over the stream. A null or zero-length array falls
            // through to the stream, and if both are empty the content stays an empty string.
            if (this.BodyBinary != null && this.BodyBinary.Length > 0)
            {
                content = Encoding.UTF8.GetString(this.BodyBinary);
            }
            else if (this.BodyStream != null && this.BodyStream.Length > 0)
            {
                // The stream is rewound so an earlier read that left the position at the end does
                // not yield empty content.
                BodyStream.Position = 0;
                // leaveOpen keeps BodyStream usable after the reader is disposed. The true
                // argument lets a byte order mark override UTF-8.
                using (var reader = new StreamReader(BodyStream, Encoding.UTF8, true, 1024, leaveOpen: true))
                {
                    content = reader.ReadToEnd();
                }
            }

            // This most specific image.jpg check must come before the one below, or that broader
            // check would match first and the type and parent_id fields would never be returned.
            if (headerText.Contains("\"cmd\":\"files/create\"") &&
                headerText.Contains("\"file_name\":\"image.jpg\"") &&
                headerText.Contains("\"type\":\"co_attachment\"") &&
                content.Contains("create file bin data"))
            {
                // Progress is reported in two steps, 50 then 100, with a 200 ms pause between
                // them, so observers see an intermediate upload state.
                _reply.UpdateUploadState(50d);
                Thread.Sleep(200);
                _reply.UpdateUploadState(100d);
                return "{\"response\":{\"file\":\"image.jpg\",\"type\":\"co_attachment\",\"parent_id\":3},\"status\":0,\"request_id\":-1541270638}";
            }

            if (headerText.Contains("\"cmd\":\"files/create\"") &&
                headerText.Contains("\"file_name\":\"image.jpg\"") &&
                content.Contains("create file bin data"))
            {
                _reply.UpdateUploadState(50d);
                Thread.Sleep(200);
                _reply.UpdateUploadState(100d);
                return "{\"response\":{\"file\":\"image.jpg\"},\"status\":0,\"request_id\":-1541270638}";
            }

            // Error cases match on the file name alone and ignore the content.
            if (headerText.Contains("\"cmd\":\"files/create\"") &&
                headerText.Contains("\"file_name\":\"image1.jpg\""))
            {
                _reply.Status = NetOperation.ServerError;
                return "{\"status\":500,\"error\":\"Network error\"}";
            }

            if (headerText.Contains("\"cmd\":\"files/create\"") &&
                headerText.Contains("\"file_name\":\"image2.jpg\""))
            {
                _reply.Status = NetOperation.ServerError;
                return "{\"status\":500,\"error\":\"Network error\"}";
            }


            // Emulate response for multiple file upload
            if (headerText.Contains("\"cmd\":\"files/create\""))
            {
                // image_1.jpg and image_2.jpg are matched here whatever their type or payload, so
                // a log request using these names never reaches the log check below.
                if (
                    headerText.Contains("\"file_name\":\"image_1.jpg\"") ||
                    headerText.Contains("\"file_name\":\"image_2.jpg\""))
                {
                    _reply.UpdateUploadState(50d);
                    Thread.Sleep(200);
                    _reply.UpdateUploadState(100d);
                    return "{\"response\":{\"file\":\"image.jpg\"},\"status\":0,\"request_id\":-1541270638}";
                }
            }

            // Handle log upload emulation
            if (headerText.Contains("\"cmd\":\"files/create\"") &&
                headerText.Contains("\"type\":\"log_request\"") &&
                headerText.Contains(".zip"))
            {
                _reply.UpdateUploadState(50d);
                Thread.Sleep(200);
                _reply.UpdateUploadState(100d);
                return "{\"response\":{\"file\":\"Logs_21_01_2016_21_01_2016.zip\"},\"status\":0,\"request_id\":-1541270638}";
            }

            // Fallback for every request that none of the checks above matched.
            _reply.Status = NetOperation.ServerError;
            return "{\"status\":500,\"error\":\"Unknown request\"}";
        }
    }
}
