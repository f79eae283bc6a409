// Target of the alias "Resources = TELTALIA.Models.Resources" in the coach windows; nothing in it
// is used.
namespace TELTALIA.Models.Resources
{
}
