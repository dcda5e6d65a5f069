/*
 * Config asset listing the filters, frames and poses offered for graduation photos. Each entry
 * pairs its asset with a localized name and an icon. Poses also carry a unique id and a character
 * animation, filters reference an environment config, and frames hold a sprite. Frames and filters
 * have no id.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/GraduationPhotoConfig",
        fileName = "GraduationPhotoConfig")]
    public partial class GraduationPhotoConfig : ScriptableObject, IConfig
    {
        public List<FilterConfig> filterConfig;
        public List<FrameConfig> frameConfig;
        public List<PoseConfig> poseConfig;
    }

    public partial class GraduationPhotoConfig
    {
        [System.Serializable]
        [I18nText]
        public struct PoseConfig
        {
            [UniqueId] public long Id;
            public PlayCharacterAnimation aniamtion;
            public I18nText poseName;
            public Sprite icon;
        }

        [System.Serializable]
        [I18nText]
        public struct FrameConfig
        {
            public Sprite frame;
            public I18nText frameName;
            public Sprite icon;
        }

        [System.Serializable]
        [I18nText]
        public struct FilterConfig
        {
            public EnvironmentConfig Filter;
            public I18nText FilterName;
            public Sprite icon;
        }
    }
}
