/*
 * Builds lookup tables from the certificate graph assets listed in CultivationModuleConfig, then
 * on each OnUpdate advances teachers' certificate experience from research and base-course
 * teaching. OnCreate loads each graph and indexes its certificate nodes by id, type, subject,
 * organization job slot and big type, with each big type ordered by level.
 * GetJobSlotCertificateData, HasCertificateFunction and the update methods walk those big-type
 * lines to find the next certificate in a line. Cultivation plans are kept one per character id
 * and are cancelled when their character is removed or their widget is unregistered. OnLoad must
 * run before OnUpdate, because the update uses the job-certificate updater created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.OrganizationSystem;
using Zennerix.School.CertificateSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.CertificateNs
{
    public class CultivationModule : Module<CultivationModule>, IUpdatable
    {
        //职业技能岗位检测
        private JobCertificateFrameSpreadUpdater jobCertificatesFrameSpreadUpdater;
        /// <summary>
        /// Maps an organization id and job slot name to the certificates whose source configs name
        /// that slot as a Job source; filled in OnCreate with one entry added per matching source
        /// config.
        /// </summary>
        public Dictionary<OrgJobCertificateKey, List<CertificateData>> orgJobCertificateDataDict = new();
        private CultivationModuleConfig cultivationModuleConfig;
        [CharacterBehaviourSelecter]
        private long cultivationBehaviourId;

        /// <summary>
        /// Loaded certificate graphs keyed by graph Id; a later graph with the same Id overwrites
        /// the earlier entry.
        /// </summary>
        private Dictionary<long, CertificateGraph> careerPlanning = new();
        /// <summary>
        /// All certificate nodes from the loaded graphs keyed by certificate Id; this is the lookup
        /// behind TryGetCertificateData and HasCertificateFunction.
        /// </summary>
        public Dictionary<long, CertificateData> certificateDatas = new();
        /// <summary>
        /// Graphs grouped by their category type, built after all graphs are loaded and read by
        /// GetCareerPlanningByCatgory.
        /// </summary>
        private Dictionary<CategoryType, List<CertificateGraph>> careerPlanningByCatgory = new();
        /// <summary>
        /// Per category, the certificates reached by following Child links from each graph's
        /// RootNode, appended in graph load order; graphs of category other or without a root are
        /// left out.
        /// </summary>
        private Dictionary<CategoryType, List<CertificateData>> categoryDict = new();
        /// <summary>
        /// One certificate per certificate type; when several nodes share a type, the one loaded
        /// last is kept.
        /// </summary>
        private Dictionary<CertificateType, CertificateData> certificateTypeDict = new();
        
        public HashSet<CultivationWidget> cultivationWidgets = new HashSet<CultivationWidget>();
        /// <summary>
        /// Active plans keyed by the character entity Id of the plan's staff, so a character has at
        /// most one registered plan.
        /// </summary>
        private Dictionary<long, CultivationPlan> cultivationPlans = new();
        public event Action<CultivationPlan> OnCultivationStart;
        public event Action<CultivationPlan> OnCultivationStateChanged;
        /// <summary>
        /// Certificates grouped by big type and sorted by ascending certificateLevel in OnCreate;
        /// the index order in each list is the progression order that every level comparison here
        /// relies on.
        /// </summary>
        public Dictionary<CertificateBigType, List<CertificateData>> certificateBigTypeDict = new();
        /// <summary>
        /// For each organization job slot key, the distinct big types of certificates that can be
        /// earned from that job; GetJobSlotCertificateData reads one progression line per entry.
        /// </summary>
        public Dictionary<OrgJobCertificateKey, List<CertificateBigType>> orgJobCertificateTypeDict = new();
        /// <summary>
        /// Subject type to the ids of certificates that support it; only values defined in the
        /// SubjectType enum are recorded.
        /// </summary>
        public Dictionary<SubjectType, HashSet<long>> CertificateSupportSubjectTypes = new();
        public Action<Staff, CertificateItem> OnStuffUnlockCertification;
        public Action<Staff, CertificateItem> OnStuffModifyCertification; // 证书升级
        public Action<Staff, CertificateItem> OnStuffCompleteCertification;

        /// <summary>
        /// Raises OnCultivationStateChanged for a plan; a null plan is ignored and nothing is
        /// raised.
        /// </summary>
        public void NotifyStateChanged(CultivationPlan cultivationPlan)
        {
            if (cultivationPlan == null)
            {
                return;
            }
            OnCultivationStateChanged?.Invoke(cultivationPlan);
        }   
        protected override void OnCreate()
        {
            base.OnCreate();
            cultivationModuleConfig = GetConfig<CultivationModuleConfig>();
            foreach (var certificateGraphPath in cultivationModuleConfig.CertificateGraphPaths)
            {
                var certificateGraph = Framework.AssetMgr.LoadAsset<CertificateGraph>(certificateGraphPath.Path);
                // Unity object truthiness: a null or destroyed asset fails this check, so a path
                // that does not load contributes no entries.
                if (certificateGraph)
                {
                    careerPlanning[certificateGraph.Id] = certificateGraph;
                    foreach (var node in certificateGraph.nodes)
                    {
                       
                        // Only CertificateData nodes are indexed; other node kinds in the graph
                        // are ignored.
                        if (node is CertificateData cert)
                        {
                            certificateDatas[cert.Id] = cert;
                            certificateTypeDict[cert.certificateType] = cert;
                            //获取支持的科目
                            var supportSubjectTypes = cert.supportSubjectTypes;
                            if (supportSubjectTypes != null && supportSubjectTypes.Count > 0)
                            {
                                
                                foreach (var supportSubjectType in supportSubjectTypes)
                                {
                                    // 检查枚举值是否有效
                                    if (Enum.IsDefined(typeof(SubjectType), supportSubjectType))
                                    {
                                        // Creates the id set for a subject on first use; a
                                        // certificate listed twice under the same subject is
                                        // stored once because the set drops duplicates.
                                        if(!CertificateSupportSubjectTypes.TryGetValue(supportSubjectType, out var certificateIds))
                                        {
                                            certificateIds = new HashSet<long>();
                                            CertificateSupportSubjectTypes[supportSubjectType] = certificateIds;
                                        }

                                        certificateIds.Add(cert.Id);
                                    } 
                                }
                            }
                            // Groups by big type in load order; sorting by level happens only
                            // after every graph is loaded.
                            if (!certificateBigTypeDict.ContainsKey(cert.type))
                            {
                                certificateBigTypeDict.Add(cert.type, new List<CertificateData>());
                            }

                            certificateBigTypeDict[cert.type].Add(cert);
                            if (cert.SourceConfigs != null)
                            {
                                //组装职业技能序列
                                foreach (var sourceConfig in cert.SourceConfigs)
                                {
                                    // Only Job sources feed the job-slot tables; other source
                                    // types are ignored here.
                                    if (sourceConfig.SourceType == CertificateSourceType.Job)
                                    {
                                        // This key must carry the same organization id and job
                                        // slot name that GetJobSlotCertificateData later derives
                                        // from a JobSlot, or its lookups miss.
                                        var orgIdAndJobCertificateKey = new OrgJobCertificateKey()
                                        {
                                            JobName = sourceConfig.JobSlotName,
                                            Id = sourceConfig.OrganizationId
                                        };
                                        if (!orgJobCertificateDataDict.TryGetValue(orgIdAndJobCertificateKey, out var jobCertificateList))
                                        {
                                            jobCertificateList = new List<CertificateData>();
                                            orgJobCertificateDataDict[orgIdAndJobCertificateKey] = jobCertificateList;
                                        }

                                        jobCertificateList.Add(cert);

                                        if (!orgJobCertificateTypeDict.TryGetValue(orgIdAndJobCertificateKey,
                                                out var bigType))
                                        {
                                            bigType = new List<CertificateBigType>();
                                            orgJobCertificateTypeDict[orgIdAndJobCertificateKey] = bigType;
                                        }

                                        // Keeps each big type once per job slot even when several
                                        // certificates of that type come from the same job.
                                        if (!bigType.Contains(cert.type))
                                            bigType.Add(cert.type);
                                    }
                                }
                            }
                        }
                    }

                    // The continue skips the scoped block below, so only graphs with a real
                    // category and a root node feed categoryDict.
                    if (certificateGraph.type == CategoryType.other || certificateGraph.RootNode == null)
                        continue;
                    {
                        if (!categoryDict.TryGetValue(certificateGraph.type, out var list))
                        {
                            list = new List<CertificateData>();
                            categoryDict[certificateGraph.type] = list;
                        }
                        // Walks the single Child chain from the root; nodes off that chain are
                        // indexed above but not listed per category.
                        for(var cert = certificateGraph.RootNode; cert != null; cert = cert.Child)
                        {
                            list.Add(cert);
                        }
                    }
                        
                    
                }
            }

            foreach (var (key, value) in certificateBigTypeDict)
            {
                // Example: a big type loaded as levels 3, 1, 2 becomes 1, 2, 3; every index-based
                // step to the next certificate depends on this order.
                value.Sort((a, b) => { return a.certificateLevel.CompareTo(b.certificateLevel); });
            }

            // Runs over careerPlanning after loading, so a graph whose Id was overwritten is
            // grouped only once.
            foreach (var (_, value) in careerPlanning)
            {
                if (!careerPlanningByCatgory.TryGetValue(value.type, out var cp))
                {
                    cp = new List<CertificateGraph>();
                    careerPlanningByCatgory[value.type] = cp;
                }

                cp.Add(value);
            }
        }

        protected override void OnDispose()
        {
            // Clears the id, type and graph lookups before the base disposal.
            certificateTypeDict.Clear();
            careerPlanning.Clear();
            certificateDatas.Clear();
            careerPlanningByCatgory.Clear();
            base.OnDispose();
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            // The updater takes CharacterModule's full staff list, so the character module must be
            // available at load time; OnUpdate drives it every tick.
            jobCertificatesFrameSpreadUpdater = new JobCertificateFrameSpreadUpdater(CharacterModule.Instance.StaffSubModule.allStaffList);
        }
        /// <summary>
        /// Raises OnCultivationStart; a null plan is ignored.
        /// </summary>
        public void TriggerCultivationStart(CultivationPlan cultivationPlan)
        {
            if (cultivationPlan == null)
            {
                return;
            }
            OnCultivationStart?.Invoke(cultivationPlan);
        }
        /// <summary>
        /// Returns the graphs of a category, or a shared empty array when none were loaded, so
        /// callers never receive null.
        /// </summary>
        public IReadOnlyList<CertificateGraph> GetCareerPlanningByCatgory(CategoryType categoryType)
        {
            if (careerPlanningByCatgory.TryGetValue(categoryType, out var val))
            {
                return val;
            }

            return Array.Empty<CertificateGraph>();
        }

        public bool TryGetCultivationPlan(long id, out CultivationPlan cultivationPlan)
        {
            return cultivationPlans.TryGetValue(id, out cultivationPlan);
        }
        /// <summary>
        /// A character counts as cultivating whenever a plan is registered under its entity Id.
        /// </summary>
        public bool IsCultivating(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            return cultivationPlans.ContainsKey(characterEntity.Id);
        }

        /// <summary>
        /// 停止修炼
        /// </summary>
        public bool TryStopCultivation(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            if (characterEntity == null)
            {
                return false;
            }

            // Returns false when no plan is registered for the character, so callers can tell that
            // nothing was stopped.
            if (!cultivationPlans.TryGetValue(characterEntity.Id, out var cultivationPlan))
            {
                return false;
            }

            // Exceptions from OnCultivationClear are logged and swallowed; the method still
            // returns true because a plan existed.
            try
            {
                cultivationPlan.OnCultivationClear();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            return true;
        }

        public void RegisterCultivationPlan(CultivationPlan cultivationPlan)
        {
            // A plan without staff has no character id to key on and is ignored.
            if (cultivationPlan.Staff == null)
            {
                return;
            }

            // Registering a second plan for the same character replaces the dictionary entry.
            cultivationPlans[cultivationPlan.Staff.CharacterEntity.Id] = cultivationPlan;
            // Hooking OnBeforeRemove cancels the plan when its character entity is about to be
            // removed; UnregisterCultivationPlan detaches the same handler.
            cultivationPlan.Staff.CharacterEntity.OnBeforeRemove += cultivationPlan.OnCultivationCancel;
        }

        public void UnregisterCultivationPlan(CultivationPlan cultivationPlan)
        {
            if (cultivationPlan.Staff == null)
            {
                return;
            }

            // Removes by the staff's character id and detaches the removal hook added in
            // RegisterCultivationPlan.
            cultivationPlans.Remove(cultivationPlan.Staff.CharacterEntity.Id);
            cultivationPlan.Staff.CharacterEntity.OnBeforeRemove -= cultivationPlan.OnCultivationCancel;
        }

        public bool TryGetCertificateData(long id, out CertificateData certificateData)
        {
            return certificateDatas.TryGetValue(id, out certificateData);
        }

        public void RegisterWidget(ProjectSchoolNs.OrganizationalNs.Organization organization,
            CultivationWidget cultivationWidget)
        {
            // Null widgets are ignored; the set holds each widget once.
            if (cultivationWidget == null)
            {
                return;
            }

            cultivationWidgets.Add(cultivationWidget);
        }

        public void UnregisterWidget(ProjectSchoolNs.OrganizationalNs.Organization organization,
            CultivationWidget cultivationWidget)
        {
            if (cultivationWidget == null)
            {
                return;
            }

            cultivationWidgets.Remove(cultivationWidget);
            // Plans bound to the widget are copied into a pooled list first, so cancelling them,
            // which may change cultivationPlans, does not alter the collection being enumerated;
            // the scope returns the list to the pool.
            using (cultivationPlans.Values.Where(t => t.Widget == cultivationWidget).ToPoolListScope(out var list))
            {
                foreach (var cultivationPlan in list)
                {
                    // Each cancel is isolated, so one failing plan does not stop the rest from
                    // being cancelled.
                    try
                    {
                        cultivationPlan.OnCultivationCancel();
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }

        public void OnUpdate(float dt)
        {
            // The incoming dt is replaced by TimeModule's GameDeltaTime, so all certificate gain
            // follows game time.
            dt = TimeNs.TimeModule.Instance.GameDeltaTime;
            // The job-slot updater runs before the course and research gains, and all of them
            // receive the same game delta.
            jobCertificatesFrameSpreadUpdater.Update(dt);
            UpdateCourseCertificates(dt);
            UpdateResearchCertificates(dt);
            UpdateCultivations(dt);
        }


        private void UpdateCultivations(float deltaTime)
        {
          
        }

        private void UpdateResearchCertificates(float dt)
        {
            // When no research is running, nobody gains research experience this tick.
            if (!TechnologyModule.Instance.IsResearching)
            {
                return;
            }
            
            // A pooled list, returned when the method ends through the using declaration; every
            // research widget appends its researchers into it.
            using var _ = CollectionPool.GetCollectionScope(out List<Zennerix.CharacterSystem.CharacterEntity> list);
            
            foreach (var (id, researchWidget) in TechnologyModule.Instance.ResearchWidgets)
            {
                researchWidget.GetResearchers(list);
            }
            
            foreach (var character in list)
            {
                // Only teachers earn research certificates; other jobs are skipped.
                if (character.Job is not Teacher teacher)
                {
                    continue;
                }
                // Applies the teacher's research property change for this tick before any
                // certificate experience.
                GameMathTools.ModifyTeacherProperty_Research(teacher, dt);
                
                // Research certificates in ascending level order; this local shadows the
                // certificateDatas field.
                var certificateDatas = certificateBigTypeDict[CertificateBigType.research];
                CertificateData last = null;
                // Finds the highest certificate in an unbroken run from the lowest level that the
                // teacher holds; a gap stops the scan. Example: holding levels 1, 2 and 4 gives
                // last = level 2.
                foreach (var certificateData in certificateDatas)
                {
                    if (!teacher.Certificates.ContainsKey(certificateData.Id))
                    {
                        break;
                    }

                    last = certificateData;
                }

                // A teacher holding none of the line gains experience toward its first
                // certificate.
                if (last == null)
                {
                    teacher.ModifyCertificateValue(certificateDatas[0].Id, certificateDatas[0].Speed * dt,
                        CertificateSourceType.Job);
                    continue;
                }

                // Example for a line A, B, C: last = C in Unlock gains nothing; last = B not yet
                // in Unlock feeds B; last = B in Unlock feeds C.
                var item = teacher.Certificates[last.Id];
                // 当为最后一个技能且技能碎片已满可解锁时不增加经验，当人物技能碎片足够解锁技能时技能碎片对应技能给予更高优先级
                if (last == certificateDatas[^1] && item.State == CertificateState.Unlock)
                {
                    continue;
                }

                if (item.State != CertificateState.Unlock)
                {
                    teacher.ModifyCertificateValue(last.Id, last.Speed * dt, CertificateSourceType.Job);
                }
                else
                {
                    var index = certificateDatas.IndexOf(last);
                    index++;
                    if (index >= certificateDatas.Count)
                        continue;
                    teacher.ModifyCertificateValue(certificateDatas[index].Id, certificateDatas[index].Speed * dt,
                        CertificateSourceType.Job);
                }
            }
        }

        private void UpdateCourseCertificates(float dt)
        {
            // No teacher has a lesson, so there is nothing to award.
            if (LessonModule.Instance.TeacherLessonDict.Count <= 0)
            {
                return;
            }

            // 遍历所有的老师教课信息，根据技能证书的发放规则，按照书教课中的课程类型，匹配对应的证书，连续匹配每一个技能证书升级
            // 由于每名老师教课一次都会计算一次匹配证书，当证书均显示升级时，不再增加对应证书的经验
            foreach (var (character, lesson) in LessonModule.Instance.TeacherLessonDict)
            {
                // Only teachers whose lesson is currently in a course earn teaching experience.
                if (character.Job is not Teacher teacher)
                {
                    continue;
                }
                if (!lesson.isInCourse)
                {
                    continue;
                }

                var course = lesson.Course;
                // Unity truthiness check: a missing course asset skips the teacher.
                if (!course)
                {
                    continue;
                }

                // 匹配增加对应技能证书经验
                List<CertificateData> certificateDatas = null;
                // Only base courses map to a teaching line, chosen by category; other course types
                // and categories leave the list null and the teacher is skipped.
                if (course.courseType == CourseType.BaseCourse)
                {
                    switch (course.categoryType)
                    {
                        case CategoryType.science:
                            certificateDatas = certificateBigTypeDict[CertificateBigType.teaching_science];
                            break;
                        case CategoryType.culture:
                            certificateDatas = certificateBigTypeDict[CertificateBigType.teaching_culture];
                            break;
                        case CategoryType.sports:
                            certificateDatas = certificateBigTypeDict[CertificateBigType.teaching_sports];
                            break;
                        case CategoryType.arts:
                            certificateDatas = certificateBigTypeDict[CertificateBigType.teaching_art];
                            break;
                    }
                }

                // Null or empty lines are skipped, which also guards the [0] and [^1] indexing
                // below.
                if (certificateDatas is not {Count: > 0})
                {
                    continue;
                }


                CertificateData last = null;
                // Same unbroken-run scan as for research: the highest certificate held without
                // gaps from the lowest level.
                foreach (var certificateData in certificateDatas)
                {
                    if (!teacher.Certificates.ContainsKey(certificateData.Id))
                    {
                        break;
                    }

                    last = certificateData;
                }

                if (last == null)
                {
                    teacher.ModifyCertificateValue(certificateDatas[0].Id, certificateDatas[0].Speed * dt,
                        CertificateSourceType.Job);
                    continue;
                }

                // Same rule as for research: keep feeding a held certificate until it reaches
                // Unlock, then move to the next one; a fully unlocked line gains nothing.
                var item = teacher.Certificates[last.Id];
                // 当为最后一个技能且技能碎片已满可解锁时不增加经验，当人物技能碎片足够解锁技能时技能碎片对应技能给予更高优先级
                if (last == certificateDatas[^1] && item.State == CertificateState.Unlock)
                {
                    continue;
                }

                if (item.State != CertificateState.Unlock)
                {
                    teacher.ModifyCertificateValue(last.Id, last.Speed * dt, CertificateSourceType.Job);
                }
                else
                {
                    var index = certificateDatas.IndexOf(last);
                    index++;
                    if (index >= certificateDatas.Count)
                        continue;
                    teacher.ModifyCertificateValue(certificateDatas[index].Id, certificateDatas[index].Speed * dt,
                        CertificateSourceType.Job);
                }
            }
        }

        /// <summary>
        /// Returns, for each big type linked to the slot's organization template and localized job
        /// name, the one certificate the staff should work toward; a new empty list comes back when
        /// the slot has no linked types.
        /// </summary>
        public List<CertificateData> GetJobSlotCertificateData(JobSlot slot, Staff staff)
        {
            var key = new OrgJobCertificateKey()
            {
                Id = slot.Organization.TemplateId,
                JobName = slot.JobSlotNameI18n.Value
            };
            List<CertificateData> data = new List<CertificateData>();

            if (!orgJobCertificateTypeDict.TryGetValue(key, out var bigTypes))
            {
                return data;
            }

            foreach (var bigType in bigTypes)
            {
                var lists = certificateBigTypeDict[bigType];
                CertificateData last = null;
                // Unlike the update methods, this scans down from the highest level and takes the
                // top certificate held, even when lower ones are missing. Example: holding levels
                // 1 and 3 of a 1, 2, 3 line gives level 3.
                for (int i = lists.Count - 1; i >= 0; i--)
                {
                    var certificateData = lists[i];
                    if (staff.Certificates.ContainsKey(certificateData.Id))
                    { 
                        last = certificateData;
                        break;
                    }
                }
                
                // When nothing in the line is held, the lowest-level certificate is the target.
                if (last == null)
                {
                    data.Add(lists[0]);
                    continue;
                }

                // When the top of the line is already unlocked, it is reported itself because
                // nothing lies beyond it.
                if (last == lists[^1] && staff.Certificates[last.Id].State == CertificateState.Unlock)
                {
                    data.Add(last);
                }
                else
                {
                    // A held certificate that is not yet unlocked stays the target; once it is
                    // unlocked, the next level is reported.
                    if (staff.Certificates[last.Id].State != CertificateState.Unlock)
                    {
                        data.Add(last);
                    }
                    else
                    {
                        var index = lists.IndexOf(last);
                        index++;
                        if (index < lists.Count)
                        {
                            data.Add(lists[index]);
                        }
                    }
                }
            }


            return data;
        }

        /// <summary>
        /// Reports whether holding the current certificate covers the target. Equal ids or an
        /// unknown target id count as covered; an unknown current id does not.
        /// </summary>
        public bool HasCertificateFunction(long curCertificateID, long targetCertificateID)
        {
            if (curCertificateID == targetCertificateID)
            {
                return true;
            }

            if (!certificateDatas.TryGetValue(targetCertificateID, out var cert))
            {
                return true;
            }

            if (!certificateDatas.TryGetValue(curCertificateID, out var curCert))
            {
                return false;
            }

            // The target must sit in the current certificate's big-type line, and an equal or
            // higher index there covers it. Example: in the line L1, L2, L3, current L3 and target
            // L2 give 2 >= 1, so true.
            if (certificateBigTypeDict.TryGetValue(curCert.type, out var cur))
            {
                var curIndex = cur.IndexOf(curCert);
                var targetIndex = cur.IndexOf(cert);
                if (targetIndex < 0)
                {
                    return false; //  证书不在序列 没有功能
                }
                return curIndex >= targetIndex;
            }

            return false;
        }
    }

    /// <summary>
    /// Dictionary key made of an organization id and a job slot name; Equals and GetHashCode both
    /// use the two fields, so keys built separately in OnCreate and GetJobSlotCertificateData match
    /// when their values agree.
    /// </summary>
    public struct OrgJobCertificateKey : IEquatable<OrgJobCertificateKey>
    {
        public long Id;
        public string JobName;

        public bool Equals(OrgJobCertificateKey other)
        {
            // String equality here is ordinal and case-sensitive, so the job name must match
            // exactly.
            return Id == other.Id && JobName == other.JobName;
        }

        public override bool Equals(object obj)
        {
            if (obj is OrgJobCertificateKey key)
            {
                return Equals(key);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, JobName);
        }
    }
}
