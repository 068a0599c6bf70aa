/*
 * Turns a string of one-digit service codes into a comma-separated text of their descriptions.
 */
using ValleBex.Model;
namespace ValleBex.Helper;

public static class ServiceCodeHelper
{
    /// <summary>
    /// An unknown code maps to an empty string.
    /// </summary>
    private static string GetServiceCodeDescription(string code)
    {
        switch (code)
        {
            case "1": return "1";
            case "2": return "Aftenlev.";
            case "3": return "Opbæring";
            case "4": return "Indbæring";
            default: return string.Empty;
        }
    }

    public static string GetServiceCodeDescriptions(string codes)
    {
        var tmpDescription = string.Empty;

        for (var i = 0; i < codes.Length; i++)
        {
            // Testing the text so far, rather than the index, means a leading unknown code adds no
            // comma: "52" gives "Aftenlev.", while "24" gives "Aftenlev., Indbæring".
            if (tmpDescription == string.Empty)
                tmpDescription = GetServiceCodeDescription(codes.Substring(i, 1));
            else
                tmpDescription += ", " + GetServiceCodeDescription(codes.Substring(i, 1));
        }
        return tmpDescription;
    }
}
