/*
 * Declares an xNode graph asset, created from the DataTable menu, that carries a unique id, a
 * localized name and an icon.
 */
using FrameworkNs;
using XNode;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.GraphNs;
using UnityEngine;
using Sirenix.OdinInspector;
using System;
using Sirenix.Utilities;
using Sirenix.Serialization;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using CharacterBehaviour;
using Newtonsoft.Json;
using Zennerix.CharacterSystem;

namespace Zennerix.School.Subject
{
    [Serializable]
    [CreateAssetMenu(fileName = "New TechnologyGraph", menuName = "DataTable/Technology/TechnologyGraph")]
    public class TechnologyGraph : NodeGraph
    {
        [UniqueId]
        public long Id;

        public I18nText Name;

        public Sprite Icon;
    }
}
