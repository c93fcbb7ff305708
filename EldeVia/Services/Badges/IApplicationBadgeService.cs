/*
 * Lets callers set, but never read, the application icon badge number.
 */
namespace EldeVia.Services.Badges
{
    public interface IApplicationBadgeService
    {
        int ApplicationIconBadgeNumber { set; }
    }
}
