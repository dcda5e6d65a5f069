namespace ProjectSchoolNs.CertificateNs
{
    public enum CultivationPlanState
    {
        /// <summary>
        /// 空闲
        /// </summary>
        idle,

        /// <summary>
        /// 进行中
        /// </summary>
        cultivating,

        /// <summary>
        /// 完成
        /// </summary>
        finish,

        /// <summary>
        /// 暂停
        /// </summary>
        pause,
    }
}
