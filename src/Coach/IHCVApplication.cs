namespace TELTALIA
{
    /// <summary>
    /// Where the app keeps its files, and the backend it talks to.
    /// </summary>
    public interface IHCVApplication
    {
        /// <summary>
        /// Emptied at every start.
        /// </summary>
        string TemporaryFolderPath { get; }
        /// <summary>
        /// The backend's base address, for example "http://127.0.0.1:5080".
        /// </summary>
        string ServerAddress { get; }
    }
}
