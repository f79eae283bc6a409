namespace TELTALIA.Views
{
    /// <summary>The root view's "Main": App starts it once the app is set up.</summary>
    public interface IMainView
    {
        void Start();
    }
}
