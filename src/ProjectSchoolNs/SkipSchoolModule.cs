using Zennerix.CharacterSystem;
using Zennerix.DispatchSystem;
using Zennerix.MissionSystem;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using System;
namespace ProjectSchoolNs
{
    [After(typeof(OtherForcesModule),typeof(TimeModule))]
    public class SkipSchoolModule : Module<SkipSchoolModule>
    {
        public System.Action OnAddStudent, OnRemoveStudent, OnSkipStudentCountChanged;
        public Dictionary<SkipSchoolPoint, List<CharacterEntity>> PointToStudentList = new Dictionary<SkipSchoolPoint, List<CharacterEntity>>();
        public Dictionary<CharacterEntity, SkipSchoolPoint> StudentPointDic=new Dictionary<CharacterEntity, SkipSchoolPoint>();
        public int currenteSkipSchoolStudentCount;
        public GameDayTimePoint AbsenceTime;
        public void calculateSkipSchoolStudentCount()
        {
            try
            {
                int preCount = currenteSkipSchoolStudentCount;
                // Before the absence time of day nobody counts as truant, even if students are
                // already parked at points.
                if (AbsenceTime > Module<TimeModule>.Instance.GameDateTime)
                {
                    currenteSkipSchoolStudentCount = 0;
                }
                else
                {
                    this.currenteSkipSchoolStudentCount = StudentPointDic.Count;
                }
                // Listeners hear only real changes, so twenty-minute ticks with no change stay
                // silent.
                if (preCount != currenteSkipSchoolStudentCount)
                {
                    OnSkipStudentCountChanged?.Invoke();
                }
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        protected override void OnCreate()
        {
            base.OnCreate();
            AbsenceTime = GetConfig<SchoolModuleConfig>().AbsenceTime;
        }
        protected override void OnLoad()
        {
            base.OnLoad();
            // Pre-creates an empty list per hiding spot so AddSkipSchoolStudent can index
            // PointToStudentList directly.
            foreach (var force in Module<OtherForcesModule>.Instance.skipSchoolPointList)
            {
                if (PointToStudentList.ContainsKey(force) == false)
                {
                    PointToStudentList.Add(force, new List<CharacterEntity>());
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
            // Recounted every twenty game minutes so the count turns on once AbsenceTime passes.
            Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(calculateSkipSchoolStudentCount);
        }

        private void OnGameDayEnd(int day)
        {
            try
            {
                calculateSkipSchoolStudentCount();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnGameDayStart(int day)
        {
            try
            {
                calculateSkipSchoolStudentCount();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
            Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
            Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(calculateSkipSchoolStudentCount);
            base.OnStop();
        }

        protected override void OnUnload()
        {
            PointToStudentList.Clear();
            StudentPointDic.Clear();
            base.OnUnload();
        }

        public void AddSkipSchoolStudent(CharacterEntity student, string point)
        {
            // The name must resolve to a SkipSchoolPoint known at load; any other name leaves
            // skipPoint null and the next line throws.
            var skipPoint = Module<OtherForcesModule>.Instance.GetForceByName(point) as SkipSchoolPoint;
            PointToStudentList[skipPoint].Add(student);
            student.AddBehaviourGroup(skipPoint.SkipSchoolBehaviour);
            // Dictionary.Add throws if the student is already truant, after they were already
            // added to the point's list.
            StudentPointDic.Add(student, skipPoint);
            calculateSkipSchoolStudentCount();
            // Sleep is set after the recount, so count listeners still see the student awake.
            student.SetIsSleep(true);
            OnAddStudent?.Invoke();
        }

        public void RemoveSkipSchoolStudent(CharacterEntity student)
        {
            // The student must be truant, otherwise the lookup throws; the return behaviour
            // replaces the hiding one.
            student.RemoveBehaviourById(StudentPointDic[student].SkipSchoolBehaviour.Id);
            student.AddBehaviourGroup(StudentPointDic[student].BackSkipSchoolBehaviour);
            PointToStudentList[StudentPointDic[student]].Remove(student);
            StudentPointDic.Remove(student);
            calculateSkipSchoolStudentCount();
            student.SetIsSleep(false);
            OnRemoveStudent?.Invoke();
        }

        public void RemoveSkipSchoolStudent(string place, MissionGrph mission)
        {
            var skipPoint = Module<OtherForcesModule>.Instance.GetForceByName(place) as SkipSchoolPoint;
            // Copied because RemoveSkipSchoolStudent edits the point's list during the loop.
            var studentlist = new List<CharacterEntity>(PointToStudentList[skipPoint]);
            foreach(var student in studentlist)
            {
                RemoveSkipSchoolStudent(student);
            }
            // Hands the cleared students to the mission through its "character list" property when
            // that holds a List<CharacterEntity>.
            if(mission.porperty.TryGetValue("character list", out var tmp))
            {
                (tmp.value as List<CharacterEntity>)?.AddRange(studentlist);
            }
        }
    }
}
