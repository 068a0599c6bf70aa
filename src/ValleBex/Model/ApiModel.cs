/*
 * Static holder for a user name and password set at runtime, plus two fixed base address strings.
 */
namespace ValleBex.Model
{
    public static class ApiModel
    {
        public static string UserName { get; set; }
        public static string Password { get; set; }
        public static string URI = "https://appapi.logistics.example/api/";
        public static string TnTUri = "https://tracking.logistics.example/api/v1/";
    }
}
