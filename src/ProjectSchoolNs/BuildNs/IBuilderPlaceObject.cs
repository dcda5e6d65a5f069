namespace ProjectSchoolNs.BuildNs
{
    /// <summary>
    /// 支持放置操作
    /// </summary>
    public interface IBuilderPlaceObject
    {
        bool IsStartPlaceObject { get; }

        bool AllowDrag { get; }

        /// <summary>
        /// 放置前触发该方法
        /// </summary>
        void StartPlaceObject();
        /// <summary>
        /// 放置后触发该方法
        /// </summary>
        void EndPlaceObject();
    }
}
