/*
 * Wraps the backend's share endpoints: it uploads a local file to another user by email, lists the
 * files shared with this user, and downloads or deletes one by id. All calls are asynchronous and
 * report through onSuccess and onFail callbacks with the HTTP code and message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using Newtonsoft.Json;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    public class ShareService : IShareService
    {
        private readonly IHCVApplication _application;
        private readonly IUSerSettings _userSettings;

        public ShareService(IHCVApplication application, IUSerSettings userSettings)
        {
            _application = application;
            _userSettings = userSettings;
        }

        public void Share(string recipientEmail, string filePath, RecievedFileType fileType, Action onSuccess, Action<int, string> onFail)
        {
            // Only the file name part of the path is sent, and both user values are escaped. For
            // example, a path ending in "my drill.pkg" goes as fileName=my%20drill.pkg, and the
            // file type travels as its integer value.
            var path = "/shares?recipient=" + Uri.EscapeDataString(recipientEmail) + "&fileName=" + Uri.EscapeDataString(Path.GetFileName(filePath))
                + "&fileType=" + (int)fileType;
            HTTPUtilities.CreateUploadFileRequestFromUrl(ServerRequest.Url(_application, path), filePath, onSuccess, onFail, null)
                .Authorize(_userSettings).Send();
        }

        public void GetRecievedFiles(Action<IEnumerable<RecievedFile>> onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/shares", HTTPMethods.Get, null,
                response => onSuccess(JsonConvert.DeserializeObject<List<RecievedFile>>(response.DataAsText)), onFail)
                .Authorize(_userSettings).Send();
        }

        public void DownloadRecievedFile(RecievedFile file, string destinationPath, Action onSuccess, Action<int, string> onFail, Action<int, int> onProgress)
        {
            // The download is addressed by the file's Id alone and written to destinationPath.
            ServerFiles.Download(_application, file.Id, destinationPath, onSuccess, onFail, onProgress);
        }

        public void DeleteRecievedFile(RecievedFile file, Action onSuccess, Action<int, string> onFail)
        {
            ServerRequest.Create(_application, "/shares/" + file.Id, HTTPMethods.Delete, null, response => onSuccess(), onFail)
                .Authorize(_userSettings).Send();
        }
    }
}
