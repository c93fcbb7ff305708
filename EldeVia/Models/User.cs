/*
 * Holds a user's token, a user message and an admin role string.
 */
namespace EldeVia.Models
{
    public class User
    {
        public string Token { get; set; }
        public string UserMsg { get; set; }
        public string AdminRole { get; set; }
    }
}
