namespace TELTALIA.Models
{
    /// <summary>
    /// The user's membership in an organisation, with the colours its articles are shown in.
    /// </summary>
    public class MemberInOrganisation
    {
        public long OrganisationUid { get; set; }
        public string OrganisationPackageColor { get; set; }
        public string OrganisationBackgroundColor { get; set; }
    }
}
