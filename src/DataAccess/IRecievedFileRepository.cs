namespace TELTALIA.DataAccess
{
    public interface IRecievedFileRepository
    {
    }
}
