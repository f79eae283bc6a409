namespace TELTALIA
{
    /// <summary>
    /// What a file another user shared is; the backend keeps it with the file.
    /// </summary>
    public enum RecievedFileType
    {
        Animation,
        Picture,
        Video,
        Package
    }
}
