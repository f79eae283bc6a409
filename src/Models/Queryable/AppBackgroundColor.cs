namespace TELTALIA.Models.Queryable
{
    /// <summary>
    /// Row of the AppBackgroundColor table.
    /// </summary>
    public class AppBackgroundColor
    {
        public long id;
        public double r;
        public double g;
        public double b;
    }
}
