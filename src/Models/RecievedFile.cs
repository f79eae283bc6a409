using System;

namespace TELTALIA.Models
{
    /// <summary>
    /// A file another user shared with this one.
    /// </summary>
    public class RecievedFile
    {
        public Guid Id { get; set; }
        public string FileName { get; set; }
        public RecievedFileType FileType { get; set; }
    }
}
