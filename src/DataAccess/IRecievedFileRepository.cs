using System.Collections.Generic;
using TELTALIA.Models;

namespace TELTALIA.DataAccess
{
    /// <summary>
    /// Files other users shared, once downloaded to this device: a package stays an archive among
    /// the received packages, any other file becomes a scene in the user's file list.
    /// </summary>
    public interface IRecievedFileRepository
    {
        /// <summary>
        /// The received packages downloaded by the logged-in user.
        /// </summary>
        IEnumerable<RecievedFile> GetRecievedPackages();
        /// <summary>
        /// Where the downloaded file is kept; its folder is created.
        /// </summary>
        string GetFilePath(RecievedFile file);
        /// <summary>
        /// Records a file downloaded to GetFilePath; a file that is not a package is added as a
        /// scene with the file's id, named after the file.
        /// </summary>
        void Add(RecievedFile file);
    }
}
