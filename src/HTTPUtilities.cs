using System;
using System.IO;
using BestHTTP;

namespace TELTALIA
{
    /// <summary>Helper methods to work with the extended Best HTTP request functionality such as download and upload of file.</summary>
    public class HTTPUtilities
    {
        /// <summary>Creates request to download file from server.</summary>
        /// <param name="url">The url of the file.</param>
        /// <param name="destinationPath">Where to save file.</param>
        /// <param name="onSuccess">This method gets called when the file was downloaded succesfully.</param>
        /// <param name="onFail">This method gets called when there was errors during the download using string message.</param>
        /// <param name="onProgress">This method gets called during the download to get the progress.</param>
        /// <returns>Request which needs to be send so the download request can begin.</returns>
        public static HTTPRequest CreateDownloadFileRequestFromUrl(string url, string destinationPath,
            Action<string> onSuccess, Action<string> onFail, Action<int, int> onProgress)
        => CreateDownloadFileRequestFromUrl(url, destinationPath, onSuccess, (code, message) => onFail?.Invoke(message), onProgress);

        /// <summary>Creates request to download file from server.</summary>
        /// <param name="url">The url of the file.</param>
        /// <param name="destinationPath">Where to save file.</param>
        /// <param name="onSuccess">This method gets called when the file was downloaded succesfully.</param>
        /// <param name="onFail">This method gets called when there was errors during the download using status code and message.</param>
        /// <param name="onProgress">This method gets called during the download to get the progress.</param>
        /// <returns>Request which needs to be send so the download request can begin.</returns>
        public static HTTPRequest CreateDownloadFileRequestFromUrl(string url, string destinationPath,
            Action<string> onSuccess, Action<int, string> onFail, Action<int, int> onProgress)
        {
            // The stream is opened as soon as the request is built, so a request that is never
            // sent leaves it open. Create truncates an older file at the destination.
            FileStream fs = new FileStream(destinationPath, FileMode.Create);
            HTTPRequest request = new HTTPRequest(new Uri(url), (req, resp) =>
            {
                // Runs for success, failure and abort alike, so the file handle is released before
                // the file may be deleted below.
                fs?.Dispose();
                if (req.State == HTTPRequestStates.Finished && resp.IsSuccess) onSuccess?.Invoke(destinationPath);
                else
                {
                    // A failed or aborted download never leaves a partial file at the destination.
                    if (File.Exists(destinationPath)) File.Delete(destinationPath);
                    // A null response means no reply was received; the status code is then
                    // reported as 0.
                    if (resp != null) onFail?.Invoke(resp.StatusCode, resp.Message);
                    else onFail?.Invoke(0, "No internet connection.");
                }
            })
            {
                // Data reaches the stream callback in fragments of up to 1 MiB (1024 * 1024
                // bytes).
                StreamFragmentSize = 1024 * 1024,
                DisableCache = true,
            };
            long fileSize = 0;
            long totalDownloaded = 0;
            request.OnStreamingData += (req, resp, dataFragment, dataFragmentLength) =>
            {
                if (resp != null && resp.IsSuccess)
                {
                    // The header is read only once: after the first fragment, fileSize is either
                    // positive or -1, so a missing or unparsable header is not looked up again.
                    if (fileSize == 0)
                    {
                        if (!resp.HasHeader("File-Size")) fileSize = -1;
                        else if (!long.TryParse(resp.GetFirstHeaderValue("File-Size"), out fileSize)) fileSize = -1;
                    }

                    totalDownloaded += dataFragmentLength;
                    // With a known size, progress is cumulative, e.g. 3 MiB of a 10 MiB file
                    // reports (3145728, 10485760). Both values are cast to int, so sizes above
                    // int.MaxValue wrap.
                    if (fileSize > 0) onProgress?.Invoke((int)totalDownloaded, (int)fileSize);
                    else onProgress?.Invoke(dataFragmentLength, dataFragmentLength);
                    // Fragments from a failed response are skipped, so only successful bodies are
                    // written to the file.
                    fs.Write(dataFragment, 0, dataFragmentLength);
                }
                // Returning true tells the library the fragment buffer may be reused.
                return true;
            };

            return request;
        }

        /// <summary>Creates request to upload file to server.</summary>
        /// <param name="url">The url to upload the file to.</param>
        /// <param name="filePath">The path of the file to upload.</param>
        /// <param name="onSuccess">This method gets called when the file was uploaded succesfully.</param>
        /// <param name="onFail">This method gets called when there was errors during the upload using status code and message.</param>
        /// <param name="onProgress">This method gets called during the upload to get the progress.</param>
        /// <returns>Request which needs to be send so the upload request can begin.</returns>
        public static HTTPRequest CreateUploadFileRequestFromUrl(string url, string filePath,
            Action onSuccess, Action<int, string> onFail, Action<int, int> onProgress)
        {
            // Ownership of the stream passes to the request, which disposes it when the request
            // finishes.
            FileStream stream = new FileStream(filePath, FileMode.Open);
            return CreateUploadFileRequestFromUrl(url, stream, onSuccess, onFail, onProgress);
        }

        /// <summary>Creates request to upload file to server.</summary>
        /// <param name="url">The url to upload the file to.</param>
        /// <param name="stream">The content to upload.</param>
        /// <param name="onSuccess">This method gets called when the file was uploaded succesfully.</param>
        /// <param name="onFail">This method gets called when there was errors during the upload using status code and message.</param>
        /// <param name="onProgress">This method gets called during the upload to get the progress.</param>
        /// <returns>Request which needs to be send so the upload request can begin.</returns>
        public static HTTPRequest CreateUploadFileRequestFromUrl(string url, Stream stream,
            Action onSuccess, Action<int, string> onFail, Action<int, int> onProgress)
        {
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
            {
                // The upload stream is disposed whatever the outcome, so callers must not reuse it
                // after the request completes.
                stream?.Dispose();
                if (req.State == HTTPRequestStates.Finished && resp.IsSuccess) onSuccess?.Invoke();
                else
                {
                    if (resp != null) onFail?.Invoke(resp.StatusCode, resp.Message);
                    else onFail?.Invoke(0, "No internet connection.");
                }
            })
            {
                UploadStream = stream,
                StreamFragmentSize = 1024 * 1024,
                DisableCache = true,
            };
            // The length is read before sending, so the stream must support Length; progress is
            // reported against this value, cast to int.
            long fileSize = stream.Length;
            request.OnUploadProgress += (req, uploaded, length) => onProgress?.Invoke((int)uploaded, (int)fileSize);

            return request;
        }
    }
}
