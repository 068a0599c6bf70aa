/*
 * Routing effect that resolves the platform effect registered under this name.
 */
using Microsoft.Maui.Controls;

namespace ValleBex.Effects;

public class NoKeyboardEffect : RoutingEffect
{
    public NoKeyboardEffect() : base("TELVIDEX.Effects.NoKeyboardEffect")
    {
    }
}
