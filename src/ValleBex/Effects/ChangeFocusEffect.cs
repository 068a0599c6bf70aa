/*
 * Routing effect that resolves the platform effect registered under the given name.
 */
using Microsoft.Maui.Controls;

namespace ValleBex.Effects;

public class ChangeFocusEffect : RoutingEffect
{
    public ChangeFocusEffect() : base("TELVIDEXCompany.ChangeFocusEffect")
    {
    }
}
