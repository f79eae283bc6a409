// Named in a using of ViewModels/Mobile/PackageDetailsViewModel.cs; nothing in it is used.
namespace CV.UI.Input
{
}
