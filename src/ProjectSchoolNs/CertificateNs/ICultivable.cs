namespace ProjectSchoolNs.CertificateNs
{
    public interface ICultivable
    {
        /// <summary>
        /// 是否可增加培养
        /// </summary>
        bool CanCultivate { get; }

        /// <summary>
        /// 培养提升能力
        /// </summary>
        float CultivateAbility { get; }
    }
}
