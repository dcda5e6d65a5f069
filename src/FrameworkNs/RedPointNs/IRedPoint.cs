using System.Collections.Generic;

namespace FrameworkNs.RedPointNs
{
    /// <summary>
    /// One red point (a badge mark). TypeId tells its kind; 0 is kept for "any kind" in queries.
    /// </summary>
    public interface IRedPoint
    {
        int TypeId { get; }
    }

    /// <summary>
    /// Raised with the holder that was listened to when a red point in it changed.
    /// </summary>
    public delegate void OnPointChanged(IRedPointHolder holder);

    /// <summary>
    /// The red points of a node and all the nodes under it, or of a group of nodes.
    /// </summary>
    public interface IRedPointHolder
    {
        /// <summary>
        /// How many red points of the kind (every kind when typeId is 0).
        /// </summary>
        int GetRedPointCount(int typeId = 0);

        /// <summary>
        /// Adds the red points of type T and kind typeId (every kind when 0) to collection.
        /// </summary>
        void GetRedPoints<T>(ICollection<T> collection, int typeId = 0) where T : IRedPoint;
    }
}
