namespace ProjectSchoolNs.BuildNs
{
    /// <summary>
    /// 支持删除操作
    /// </summary>
    public interface IBuilderDeleteObject
    {
        bool IsBatch { get; set;}

        /// <summary>
        /// 删除前触发该方法
        /// </summary>
        void StartDeleteObject();
        /// <summary>
        /// 删除后触发该方法
        /// </summary>
        void EndDeleteObject();
    }
}
