/*
 * Declares an Entry subclass whose empty constructor adds nothing beyond Entry's own behavior.
 */
namespace ValleBex.Custom
{
    public class NoKeyboardEntry : Entry
    {
        public NoKeyboardEntry()
        {

        }
    }
}
