/*
 * Lists the map providers to choose from: Google or Apple.
 */
namespace ValleBex.Model;

public enum MapSetting
{
    Google, Apple
}
