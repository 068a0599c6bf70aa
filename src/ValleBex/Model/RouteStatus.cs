/*
 * Route status codes as an enum; its one member, AFSLUT, is 5.
 */
namespace ValleBex.Model;

public enum RouteStatus
{
    AFSLUT = 5
}
