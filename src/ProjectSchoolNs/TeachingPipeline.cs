/*
 * Links one student source to classes grouped by grade level, with slot 0 holding first-grade
 * classes. It auto-recruits that source's students into slot-0 classes with free seats when such a
 * class joins or finishes building. It keeps TeachingPipelineModule's class-to-pipeline index in
 * step as classes join or leave, and re-slots or drops a class whose grade is changed manually.
 * When read from JSON, the source and classes are restored by id, waiting until the source
 * registers or the map finishes loading. Destroy unhooks the events and clears the red point.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Linq;

namespace ProjectSchoolNs {
	/// <summary>
	/// 教学管线
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class TeachingPipeline {
		public enum ErrorType {
			none,
			warning,
			error,
		}
		
		public StudentSourceInstance studentSource { get;private set; }
		/// <summary>
		/// Three slots indexed by gridLevel minus 1, so levels 1 to 3 map to slots 0 to 2.
		/// </summary>
		public readonly List<Class>[] classes = new List<Class>[] {
			new List<Class>(),
			new List<Class>(),
			new List<Class>()
		};
		
		public readonly string redPointName;

		[JsonProperty]
		int _recruitCount;
		[JsonProperty]
		public int graduateCount;

		public ErrorType error;

		readonly List<RecruitableCharacter> tempList = new List<RecruitableCharacter>();


        #region SERIALIZER

        [JsonConstructor]
		TeachingPipeline() {
			// Red point key derived from this object's hash code; Destroy clears it.
			redPointName = $"Schedule.Class.Pipeline.{GetHashCode()}";
		}
		
		public TeachingPipeline(StudentSourceInstance studentSource) : this() {
			this.studentSource = studentSource;
			// Subscribes to class removal, manual grade change and build finish; Destroy removes
			// all three.
			RegisterEvents();
		}

		[JsonProperty]
		long studentSourceID {
			// Written as 0 when no source is set.
			get => studentSource?.id ?? 0;
			set {
				// The JSON path subscribes here, since the parameterless constructor does not call
				// RegisterEvents.
				RegisterEvents();
				if (Module<StudentSourcesModule>.Instance.studentSourceInstanceDict
					.TryGetValue(value, out var ss)) {
					SetStudentSource(ss);
					return;
				}

				// If the source is not registered yet, this waits on onRegisterStudentSource. The
				// local handler unsubscribes itself when the matching id arrives, and TryAdd
				// leaves an existing pipelineDict entry in place.
				Module<StudentSourcesModule>.Instance.onRegisterStudentSource += LoadStudentSource;

				void LoadStudentSource(StudentSourceInstance ss) {
					if (ss.id != value) return;
					Module<StudentSourcesModule>.Instance.onRegisterStudentSource -= LoadStudentSource;
					SetStudentSource(ss);
				}

				void SetStudentSource(StudentSourceInstance ss) {
					this.studentSource = ss;
					Module<TeachingPipelineModule>.Instance.pipelineDict.TryAdd(ss, this);
				}
			}
		}

		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		long[] classLongIDs {
			get {
				List<Class> classes = new List<Class>();
				classes.AddRange(this.classes[0]);
				classes.AddRange(this.classes[1]);
				classes.AddRange(this.classes[2]);
				// Flattens slots 0, 1 and 2 in order, writing null classes as id 0.
				return classes.ConvertTo(c => (!(c == null)) ? c.Id : 0);
			}
			set {
				if (value == null) {
					return;
				}
				// Ids are resolved only after the map loads, and AddClass re-slots each class by
				// its current gridLevel. Ids that are not found or are not a Class are skipped.
				Action onMapLoaded = delegate {
					try {
						for (int i = 0; i < value.Length; i++) {
							if (Module<OrganizationModule>.Instance.TryGetOrgainzation(value[i], out var org) && org is Class cls) {
								AddClass(cls);
							}
						}
					} catch (Exception exception) {
						Debug.LogException(exception);
					}
				};
				Module<MapModule>.Instance.OnLoadMapCompelete += onMapLoaded;
			}
		}

		#endregion


		void RegisterEvents() {
			Module<OrganizationModule>.Instance.ClassSubModule.OnRemoveClass += RemoveClass;
			Module<OrganizationModule>.Instance.ClassSubModule.OnChangeClassGradeManually += OnChangeClassGradeManually;
			UI_BuildMode_OrganizationModePanel.instance.onBuildFinish += OnBuildFinish;
		}


		public void Destroy() {
			// Walks backwards because RemoveClass removes from the list being iterated.
			for (int c = 0; c < classes.Length; c++) {
				for (int i = classes[c].Count - 1; i >= 0; i--) {
					RemoveClass(classes[c][i]);
				}
			}
			Module<OrganizationModule>.Instance.ClassSubModule.OnRemoveClass -= RemoveClass;
			Module<OrganizationModule>.Instance.ClassSubModule.OnChangeClassGradeManually -= OnChangeClassGradeManually;
			UI_BuildMode_OrganizationModePanel.instance.onBuildFinish -= OnBuildFinish;
			Singleton<RedPointManager>.Instance.ClearAllRedPoint(redPointName);
		}


		public void RecruitStudents() {
			if(!Module<MapModule>.Instance.MapIsLoaded) {
				return;
			}
			if(studentSource == null) {
				return;
			}
			tempList.Clear();
			foreach(var r in Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList) {
				if(r.Character.Job is Student stu && stu.studentSource == studentSource) {
					tempList.Add(r);
				}
			}
			if(tempList.Count == 0) {
				return;
			}
			foreach(var c in classes[0]) {
				if(!c) {
					continue;
				}
				var capacity = c.ClassMember.Capacity;
				var count = c.ClassMember.MemberCount;
				// Example: capacity 30 with 28 members fills at most 2 seats, stopping when free
				// seats reach 0. Recruited students leave tempList, so the next class only sees
				// the remainder.
				if(capacity - count > 0) {
					var recruitedAny = false;
					var recruitedCount = 0;
					for(int i = tempList.Count - 1;i >= 0;--i) {
						var r = tempList[i];
						Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitStudent(r);
						
						c.AddStudent(r.Character.Job.CharacterEntity);
						recruitedCount++;
						recruitedAny = true;
						var freeSeats = c.ClassMember.Capacity - c.ClassMember.MemberCount;
						tempList.Remove(r);
						if(freeSeats <= 0) {
							break;
						}
					}
					// One soft message per class that received students, showing the class name,
					// site name and count.
					if(recruitedAny) {
						CommonMessageBox.NewSoftMessageBoxV2(
							Framework.I18nMgr.GetText("自动招募"), 
							Framework.I18nMgr.GetFormartText("自动招募x名学生", "{0}自动招募来自{1}的{2}名学生", c.GetName(), studentSource.config.siteNameI18n.GetText(),recruitedCount),
							studentSource.config.characterPost,
							null,null, 5);
					}
				}
			}
		}


		public void AddClass(Class c) {
			if(!c) {
				return;
			}
			// Levels above 3 are not tracked by a pipeline.
			if(c.gridLevel > 3) {
				return;
			}
			var gridLevel = c.gridLevel - 1;
			if(classes[gridLevel] == null) {
				classes[gridLevel] = new List<Class>();
			}
			if(classes[gridLevel].Contains(c)) {
				return;
			}
			if(!Module<TeachingPipelineModule>.Instance.classDict.ContainsKey(c)) {
				Module<TeachingPipelineModule>.Instance.classDict.Add(c, new List<TeachingPipeline>());
			}
			// classDict is shared across pipelines, so one class can map to several pipelines.
			Module<TeachingPipelineModule>.Instance.classDict[c].Add(this);
			classes[gridLevel].Add(c);
			// Adding a first-grade class triggers immediate recruiting.
			if(gridLevel == 0) {
				RecruitStudents();
			}
			Module<TeachingPipelineModule>.Instance.onSetClass?.Invoke(this, c.gridLevel);
		}


		public void RemoveClass(Class c) {
			if(!c) {
				return;
			}
			for(var i = 0; i < classes.Length; i++) {
				if(classes[i].Contains(c)) {
					classes[i].Remove(c);
					var pipelines = Module<TeachingPipelineModule>.Instance.classDict[c];
					pipelines.Remove(this);
					// The class leaves classDict once no pipeline refers to it.
					if(pipelines.Count == 0) {
						Module<TeachingPipelineModule>.Instance.classDict.Remove(c);
					}
				}
			}
		}

		public void RefreshAfterExam() {
			// Rotates the lists one slot up by swapping with a carried value. Slots [A,B,C] become
			// [C,A,B], so the old slot-2 list lands in slot 0.
			var last = classes[^1];
			for(int i = 0; i < classes.Length; i++) {
				(classes[i], last) = (last, classes[i]);
			}
		}
		
		
		void OnChangeClassGradeManually(Class c) {
			if(!c) {
				return;
			}
			var inPipline = false;
            for (int i = 0; i < classes.Length; i++)
            {
				if (classes[i].Contains(c))
				{
					inPipline = true;
				}
            }
			if (!inPipline)
			{
				//并未在这条教学计划中
				return;
			}
			// The class is removed first, then re-added by its new gridLevel. A grade past the
			// last slot leaves it out and shows a message instead.
			RemoveClass(c);
			var gridLevel = c.gridLevel - 1;
			if(gridLevel >= classes.Length) {
				CommonMessageBox.NewSoftMessageBoxV2(
					Framework.I18nMgr.GetText("教学计划"), 
					Framework.I18nMgr.GetFormartText("班级从教学计划移除", "{0}从{1}的教学计划移除", c.GetName(),studentSource.config.siteNameI18n.GetText()),
					c.GetIcon());
			} 
			else {
				AddClass(c);
			}
		}
		
		
		void OnBuildFinish(Organization org) {
			for(int i = 0; i < classes.Length; i++) {
				// Recruits when the finished build is a grade-1 class already held by this
				// pipeline.
				if(org is Class c && classes[i].Contains(c) && c.gridLevel == 1) {
					RecruitStudents();
				}
			}
		}


		/// <summary>
		/// Builds Odin dropdown entries for every non-null class in the organization module.
		/// </summary>
		IEnumerable<ValueDropdownItem<Class>> GetClasses() {
			foreach(var c in Module<OrganizationModule>.Instance.ClassSubModule.ClassList) {
				if(!c)
					continue;
				yield return new ValueDropdownItem<Class>(c.GetName(), c);
			}
		}
		

		public void ChangeStudentSource(StudentSourceInstance newSS) {
			if(studentSource == newSS) {
				return;
			}
			// Only swaps the reference; pipelineDict and the class slots are left unchanged.
			studentSource = newSS;
		}
		
		
		/// <summary>
		/// Negative capacities count as 0. Example: two first-grade classes of 20 seats give a sum
		/// of 40, a warning if studentToGenerate is 50 and no error at 40 or less. Warnings also
		/// return true, and the result is stored in error.
		/// </summary>
		public bool IsError(out string reason, out ErrorType errorType) {
			
			var sum = 0;
			foreach(var c in classes[0]) {
				sum += Mathf.Max(c.ClassMember.Capacity, 0);
			}
			
			errorType = ErrorType.none;
			
			if (studentSource == null) {
				reason = Framework.I18nMgr.GetText("请选择一个生源点");
				errorType = ErrorType.error;
			}
			else if (classes[0].Count == 0) {
				reason = Framework.I18nMgr.GetText("没有一年级班级，计划已中断！");
				errorType = ErrorType.error;
			}
			else if (sum <= 0) {
				reason = Framework.I18nMgr.GetText("目标班级无可容纳学生座位，计划已中断！");
				errorType = ErrorType.error;
			}
			else if (sum < studentSource.studentToGenerate) {
				reason = Framework.I18nMgr.GetText("目标班级可容纳学生数量不足，部分学生无法录取！");
				errorType = ErrorType.warning;
			}
			else {
				reason = null;
			}
			error = errorType;
			return reason != null;
		}
	}
}
