/*
 * Turns a stored color row into the model, casting r, g and b to float, in one direction only.
 */
namespace TELTALIA.Models.Mappers
{
    public class AppBackgroundColorMapper
    {
        public AppBackgroundColor ToEntity(Queryable.AppBackgroundColor dbColor)
        {
            return new AppBackgroundColor
            {
                R = (float)dbColor.r,
                G = (float)dbColor.g,
                B = (float)dbColor.b
            };
        }
    }
}
