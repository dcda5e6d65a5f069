namespace ProjectSchoolNs.CertificateNs
{
    public enum CertificateState
    {
        /// <summary>
        /// 任何来源都未满足解锁条件
        /// </summary>
        NotUnlock,
        /// <summary>
        /// 任何来源都未解锁，但至少有一来源可参与培养
        /// </summary>
        Cultivable,
        /// <summary>
        /// 至少一来源完成培养
        /// </summary>
        Unlock
    }
}
