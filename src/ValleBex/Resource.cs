/*
 * Exposes the Android resource constants under the ValleBex namespace by inheriting
 * ResourceConstant, adding nothing of its own.
 */
using _Microsoft.Android.Resource.Designer;

namespace ValleBex
{
    public class Resource : ResourceConstant
    {
        public Resource() { }
    }
}
