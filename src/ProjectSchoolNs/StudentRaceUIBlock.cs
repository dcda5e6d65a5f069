/*
 * Stores a student source so this block can produce a StudentRaceTips tooltip. GetTipsData gets a
 * StudentRaceTips instance from ObjectTable on the middle UI layer with no parent. It fills that
 * instance from the stored source and returns its GameObject, so SetData must run first for the
 * tip to have data.
 */
using UnityEngine;
using Zennerix;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ProjectSchoolNs;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;

namespace ProjectSchoolNs
{
    public class StudentRaceUIBlock : MonoBehaviour, I_Tipsable
    {
        StudentSourceInstance source;
        StudentRaceConfig race;
        public void SetData(StudentSourceInstance source, StudentRaceConfig race)
        {
            this.source = source;
            this.race = race;
        }
        GameObject I_Tipsable.GetTipsData()
        {
            var inst=ObjectTable.GetUIDataInstanceComponment<StudentRaceTips>("",UILayer.MiddleUI,null);
            inst.SetData(source);
            return inst.gameObject;
        }
    }
}
