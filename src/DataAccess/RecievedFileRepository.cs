namespace TELTALIA.DataAccess
{
    public class RecievedFileRepository : IRecievedFileRepository
    {
    }
}
