using UnityEngine;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Archive data holding one texture, stored as a PNG image.
    /// </summary>
    public abstract class TextureArchiveData : IArchiveData
    {
        public Texture2D Texture2D;
    }
}
