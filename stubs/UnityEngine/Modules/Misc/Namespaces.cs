// Stand-in for the Unity engine: namespaces of engine packages that the files import but use next to nothing from (UIElements, U2D, Localization, Animations, VFX...).
// A namespace reaches the game's assembly only through a type, hence one small type in each.
namespace UnityEngine.UIElements
{
    public enum Visibility { Visible, Hidden }
}

namespace UnityEngine.U2D
{
    internal static class U2DModule { }
}

namespace UnityEngine.TextCore
{
    internal static class TextCoreModule { }
}

namespace UnityEngine.Localization
{
    internal static class LocalizationModule { }
}

namespace UnityEngine.Animations
{
    internal static class AnimationsModule { }
}

namespace UnityEngine.Animations.Rigging
{
    internal static class RiggingModule { }
}

namespace UnityEngine.Experimental.GlobalIllumination
{
    internal static class GlobalIlluminationModule { }
}

namespace UnityEngine.VFX
{
    public static class VFXTypes { }
}
