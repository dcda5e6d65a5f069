using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// School configuration that exposes an id, a name and an icon sprite.
    /// </summary>
    public interface ISchoolConfig
    {
        long id { get; }
        string name { get; }
        Sprite icon { get; }
    }
}
