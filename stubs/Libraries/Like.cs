// Stand-in for Like.ViewModels (LikeViewModel): the shared part only takes it in ItemDetailsPageViewModel's
// constructor and keeps it in a property; no member of it is used.
namespace Like.ViewModels
{
    public class LikeViewModel
    {
    }
}
