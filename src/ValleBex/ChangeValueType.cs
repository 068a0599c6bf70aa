/*
 * Lists the two kinds of value a change can apply to: weight or volume.
 */
namespace ValleBex;

public enum ChangeValueType
{
    Weight,
    Volume
}
