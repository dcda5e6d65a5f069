namespace ProjectSchoolNs {
    /// <summary>
    /// 已经带有优先级
    /// </summary>
    interface I_HavePriority
    {
        /// <summary>
        /// Higher-priority behaviours can pre-empt lower ones, except once a flow has entered its
        /// safe stage.
        /// </summary>
        float priority { get; set; }
    }

}
