/*
 * Lists the scan modes: lookup, receive, return, damage and running scan.
 */
namespace ValleBex;

public enum DLScanType
{
    Lookup,
    Receive,
    Return,
    Damage,
    RunningScan
}
