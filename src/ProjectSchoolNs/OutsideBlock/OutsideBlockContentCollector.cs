/*
 * Config asset gathering the plot contents: emptyContent is the fallback for a plot with no
 * content, an unknown saved id or no upgrade table, and OutsideBlockContents is indexed by id when
 * OutSideBlockSubModule loads.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Zennerix;
using Sirenix.Serialization;
using TMPro;
using UnityEngine.UI;
using Helpers2;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine.Serialization;
using ProjectSchoolNs.MissionNs;

namespace ProjectSchoolNs.OutsideBlock
{
    [CreateAssetMenu(menuName = "DataTable/OutsideBlock/OutsideBlockContentCollector")]
    public class OutsideBlockContentCollector : ScriptableObject, IBeforeBuildConfig
    {
        public OutsideBlockContent emptyContent;
        public OutsideBlockContent AucitionContent;
        public List<OutsideBlockContent> schoolBuildContent;

        public List<OutsideBlockContent> OutsideBlockContents = new List<OutsideBlockContent>();
    }
}
