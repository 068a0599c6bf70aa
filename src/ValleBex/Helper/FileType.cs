/*
 * Tells image files apart from signature files.
 */
namespace ValleBex.Helper;

public enum FileType { IMG, SIG }
