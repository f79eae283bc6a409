// Named in a using of Views/Coach/VideoTutorialsView.xaml.cs; nothing in it is used.
namespace CV.Core
{
}
