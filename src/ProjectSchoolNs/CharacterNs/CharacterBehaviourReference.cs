using System;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 行为表中的一项：行为组的 id、名字、资源路径，以及是否同一角色只能有一个
    /// </summary>
    [Serializable]
    public class CharacterBehaviourReference
    {
        public long Id;
        public string Name;
        /// <summary>
        /// CharacterBehaviourGroupV2 资源的路径（AssetMgr.LoadAsset 读取）
        /// </summary>
        public string Path;
        public bool IsUnique;
    }
}
