using System;
using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// Files users share with each other through the backend, by the recipient's e-mail.
    /// </summary>
    public interface IShareService
    {
        /// <summary>
        /// Sends the file (a scene's file or a package's archive) under its file name; 404 when no
        /// user has that e-mail.
        /// </summary>
        void Share(string recipientEmail, string filePath, RecievedFileType fileType, Action onSuccess, Action<int, string> onFail);
        /// <summary>
        /// The files other users shared with the logged-in user.
        /// </summary>
        void GetRecievedFiles(Action<IEnumerable<RecievedFile>> onSuccess, Action<int, string> onFail);
        void DownloadRecievedFile(RecievedFile file, string destinationPath, Action onSuccess, Action<int, string> onFail, Action<int, int> onProgress);
        void DeleteRecievedFile(RecievedFile file, Action onSuccess, Action<int, string> onFail);
    }
}
