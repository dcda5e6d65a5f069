/*
 * Builds analytics events from game state and hands them to DataAnalyticsManager. The static
 * constructor reflects over this class once. Properties marked with a parameter attribute are
 * registered in parameterInfos, and the common ones are also listed in commonParameters. [Event]
 * methods with a custom Name get an entry in methodEventNameMap. Each event method starts from a
 * dictionary of the common parameters, adds its own values under fixed keys, and calls
 * ExecuteEventByCaller, which sends the compiler-supplied calling method name, remapped if needed,
 * as the event name. Some overloads gather their data from game modules and forward it to the
 * overload that takes explicit values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Fenbemex;
using JetBrains.Annotations;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.AnalyticsNs
{
    public static class AnalyticsEvent
    {
        /// <summary>
        /// Registry entry for one reflected property. IsCommon marks values read into every event,
        /// IsDefine marks entries stored without a getter whose value a caller must supply, and
        /// ValueType records the property type.
        /// </summary>
        private class ParameterInfo
        {
            public bool IsCommon;
            public bool IsDefine;
            public IGetter Getter;
            public Type ValueType;
        }

        /// <summary>
        /// Marks a static property of this class as an event parameter; CollectParameters skips it
        /// when Invalid is true, and the derived attribute types decide how it is registered.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        private class ParameterAttribute : Attribute
        {
            public bool Invalid { get; set; }
        }

        /// <summary>
        /// Registers only a property's name and type, with no getter, so the getter-based
        /// TryAddParameter refuses it and its value can only arrive through TryAddDefineParameter.
        /// </summary>
        [MeansImplicitUse]
        [AttributeUsage(AttributeTargets.Property)]
        private class DefineParameterAttribute : ParameterAttribute
        {
        }

        /// <summary>
        /// Registers a property whose value GetCommonParametersDict reads into every event's
        /// dictionary.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        private class CommonParameterAttribute : ParameterAttribute
        {
        }

        /// <summary>
        /// Marks an event method; a non-empty Name replaces the method name as the event name that
        /// is sent.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        private class EventAttribute : Attribute
        {
            public string Name { get; set; }
        }

        private static DataAnalyticsManager dataAnalytics => Singleton<DataAnalyticsManager>.Instance;
        /// <summary>
        /// Names of the common parameters in the order reflection returned them;
        /// GetCommonParametersDict walks this list for each event.
        /// </summary>
        private static List<string> commonParameters;

        /// <summary>
        /// Keyed by property name; filled once by CollectParameters and read by TryAddParameter and
        /// TryAddDefineParameter.
        /// </summary>
        private static Dictionary<string, ParameterInfo> parameterInfos;

        /// <summary>
        /// Holds an entry only when a method's event name differs from its method name, so a
        /// missing key means the method name is sent unchanged.
        /// </summary>
        private static Dictionary<string, string> methodEventNameMap;

        /// <summary>
        /// Runs before any member of the class is first used; the collections must exist before the
        /// two Collect methods fill them.
        /// </summary>
        static AnalyticsEvent()
        {
            commonParameters = new List<string>();
            parameterInfos = new Dictionary<string, ParameterInfo>();
            methodEventNameMap = new Dictionary<string, string>();
            CollectParameters();
            CollectMethods();
        }

        /// <summary>
        /// Scans every static property of this class, public or not; one whose getter cannot be
        /// built is dropped, with an error logged only for common parameters.
        /// </summary>
        private static void CollectParameters()
        {
            foreach (var propertyInfo in typeof(AnalyticsEvent).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (propertyInfo.IsDefined(typeof(ParameterAttribute)))
                {
                    var attribute = propertyInfo.GetCustomAttribute<ParameterAttribute>();
                    if (attribute.Invalid)
                        continue;
                    // Common and Define both derive from ParameterAttribute, so these type tests
                    // pick the specific kind and a plain [Parameter] falls through to the last
                    // branch.
                    if (attribute is CommonParameterAttribute)
                    {
                        var getter = PropertyAccessorUtility.GetPropertyAccessor(propertyInfo);
                        if (getter == null)
                        {
                            Debug.LogError($"不支持指定类型的参数: {propertyInfo.PropertyType.Name}");
                            continue;
                        }

                        parameterInfos[propertyInfo.Name] = new ParameterInfo()
                        {
                            Getter = getter,
                            ValueType = propertyInfo.PropertyType,
                            IsCommon = true,
                        };
                        commonParameters.Add(propertyInfo.Name);
                    }
                    else if (attribute is DefineParameterAttribute)
                    {
                        parameterInfos[propertyInfo.Name] = new ParameterInfo()
                        {
                            IsDefine = true,
                            ValueType = propertyInfo.PropertyType,
                        };
                    }
                    else
                    {
                        // Plain [Parameter] properties get a getter but are not added
                        // automatically; the event methods below pass their values through the
                        // three-argument TryAddParameter instead.
                        var getter = PropertyAccessorUtility.GetPropertyAccessor(propertyInfo);
                        if (getter == null)
                            continue;

                        parameterInfos[propertyInfo.Name] = new ParameterInfo()
                        {
                            Getter = getter,
                            ValueType = propertyInfo.PropertyType,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Only static methods carrying [Event] are considered; methods without it, such as UI_use,
        /// still go out under their own name through ExecuteEventByCaller.
        /// </summary>
        private static void CollectMethods()
        {
            foreach (var methodInfo in typeof(AnalyticsEvent).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (methodInfo.IsDefined(typeof(EventAttribute)))
                {
                    var attribute = methodInfo.GetCustomAttribute<EventAttribute>();
                    var eventName = methodInfo.Name;
                    if (!string.IsNullOrEmpty(attribute.Name))
                    {
                        eventName = attribute.Name;
                    }

                    if (methodInfo.Name != eventName)
                    {
                        methodEventNameMap[methodInfo.Name] = eventName;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a registered parameter through its getter. It returns false and leaves args
        /// untouched for an unknown name, a define parameter or a getter that throws; the exception
        /// is logged so one failing property does not stop the event.
        /// </summary>
        private static bool TryAddParameter(Dictionary<string, object> args, string parameterName)
        {
            if (!parameterInfos.TryGetValue(parameterName, out var info))
                return false;

            if (info.IsDefine)
                return false;

            try
            {
                var value = info.Getter.GetObject();
                args[parameterName] = value;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the value under the key without consulting the registry, overwriting any earlier
        /// entry of the same name, and always returns true.
        /// </summary>
        private static bool TryAddParameter(Dictionary<string, object> args, string parameterName, object value)
        {
            args[parameterName] = value;
            return true;
        }

        /// <summary>
        /// Accepts a caller-supplied value only for a name present in parameterInfos; a null value
        /// or an unknown name returns false. The entry does not have to be a define parameter.
        /// </summary>
        private static bool TryAddDefineParameter(Dictionary<string, object> args, string defineParameterName, object value)
        {
            if (value == null)
                return false;

            if (!parameterInfos.TryGetValue(defineParameterName, out var info))
                return false;

            args[defineParameterName] = value;
            return true;
        }

        /// <summary>
        /// Builds a fresh dictionary for each event, so getters such as UTCTimeStamp are evaluated
        /// at send time; parameters whose getter failed are simply absent.
        /// </summary>
        private static Dictionary<string, object> GetCommonParametersDict()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (var parameter in commonParameters)
            {
                TryAddParameter(result, parameter);
            }

            return result;
        }

        /// <summary>
        /// 执行指定数据分析事件
        /// </summary>
        public static void ExecuteEvent(string eventName, Dictionary<string, object> args)
        {
            // Sends the name as given, without looking it up in methodEventNameMap.
            dataAnalytics.ExecuteEvent(eventName, args);
        }

        /// <summary>
        /// 使用方法名称执行指定数据分析事件, 根据事件方法的设定可以修改事件名称
        /// </summary>
        public static void ExecuteEventByMethod(string methodName, Dictionary<string, object> args)
        {
            // A null or empty name sends nothing.
            if (string.IsNullOrEmpty(methodName))
                return;

            var actualMethodName = methodName;
            if (methodEventNameMap.TryGetValue(methodName, out var eventName))
            {
                actualMethodName = eventName;
            }

            dataAnalytics.ExecuteEvent(actualMethodName, args);
        }

        /// <summary>
        /// The compiler fills caller with the calling member's name, e.g. "level_distribution" when
        /// called from level_distribution; when one overload forwards to another, the inner one's
        /// name is the same. An explicit empty string sends nothing.
        /// </summary>
        public static void ExecuteEventByCaller(Dictionary<string, object> args, [CallerMemberName] string caller = "")
        {
            if (string.IsNullOrEmpty(caller))
                return;

            var actualMethodName = caller;
            if (methodEventNameMap.TryGetValue(caller, out var eventName))
            {
                actualMethodName = eventName;
            }

            dataAnalytics.ExecuteEvent(actualMethodName, args);
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 as a decimal string. Convert.ToInt64 rounds to the
        /// nearest integer, ties to even, instead of truncating: 90.6 seconds gives "91" and 90.5
        /// gives "90".
        /// </summary>
        public static string ToTimestamp(this DateTime time)
        {
            return Convert.ToInt64(((time - new DateTime(1970, 01, 01)).TotalSeconds)).ToString();
        }

        #region Analytics Event


        /// <summary>
        /// Both times are sent as epoch-second strings under the keys play_strat and play_out.
        /// </summary>
        [Event]
        public static void play_duration(DateTime play_strat,DateTime play_out)
        {
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "play_strat", play_strat.ToTimestamp());
            TryAddParameter(parameters, "play_out", play_out.ToTimestamp());
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void level_distribution()
        {
            // school_level is read from the school module at the moment of the call.
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "school_level", school_level);
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void daily_situation()
        {
            // Each value comes from its property getter evaluated now, so the event reflects the
            // state at the time of the call.
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "teacher_maintenance", teacher_maintenance);
            TryAddParameter(parameters, "facilities_maintenance", facilities_maintenance);
            TryAddParameter(parameters, "student_tuition", student_tuition);
            TryAddParameter(parameters, "shop_income", shop_income);
            TryAddParameter(parameters, "event_budget", event_budget);
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void school_number()
        {
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "student_number", student_number);
            TryAddParameter(parameters, "teacher_number", teacher_number);
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void research_progress(long technolegyid)
        {
            // technolegyid comes from the caller, while research_point is read from the technology
            // module total.
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "research_point", research_point);
            TryAddParameter(parameters, "technolegyid", technolegyid);
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void student_recruit(long recruitid, int recruit_favor, int invest_money, int invest_culture,
            int invest_science, int invest_atr, int invest_sport)
        {
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "recruitid", recruitid);
            TryAddParameter(parameters, "recruit_favor", recruit_favor);
            TryAddParameter(parameters, "invest_money", invest_money);
            TryAddParameter(parameters, "invest_culture", invest_culture);
            TryAddParameter(parameters, "invest_science", invest_science);
            TryAddParameter(parameters, "invest_atr", invest_atr);
            TryAddParameter(parameters, "invest_sport", invest_sport);
            ExecuteEventByCaller(parameters);
        }
        [Event]
        public static void goods_sales(long goodsid,int daily_sales) 
        {
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "goodsid", goodsid);
            TryAddParameter(parameters, "daily_sales", daily_sales);
            ExecuteEventByCaller(parameters);
        }
        /// <summary>
        /// Sends one goods_sales event per entry of today's purchase counts, with the key as
        /// goodsid and the count as daily_sales; an empty dictionary sends nothing.
        /// </summary>
        public static void goods_sales()
        {
            foreach (var (key, value) in Module<GameItemModule>.Instance.QuantityPurchasedToday)
            {
                var count = value;
                var goodsid = key;
                goods_sales(goodsid, count);
            }
        }
        [Event]
        public static void exam_pass(float lv1_pass_rate , float lv2_pass_rate  , float lv3_pass_rate  , float lv4_pass_rate , float lv5_pass_rate)
        {
            // Pass rates come from the caller; the exam count and the four teacher-average points
            // are read from properties.
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "exam_times", exam_times);
            TryAddParameter(parameters, "lv1_pass_rate", lv1_pass_rate);
            TryAddParameter(parameters, "lv2_pass_rate", lv2_pass_rate);
            TryAddParameter(parameters, "lv3_pass_rate", lv3_pass_rate);
            TryAddParameter(parameters, "lv4_pass_rate", lv4_pass_rate);
            TryAddParameter(parameters, "lv5_pass_rate", lv5_pass_rate);
            TryAddParameter(parameters, "culture_point", culture_point);
            TryAddParameter(parameters, "science_point", science_point);
            TryAddParameter(parameters, "art_point", art_point);
            TryAddParameter(parameters, "sport_point", sport_point);
            ExecuteEventByCaller(parameters);
        }
        /// <summary>
        /// Counts passes and totals per TargetMajor difficulty over the passed and failed results
        /// together, then reports difficulties 1 to 5; other difficulties are counted but not sent.
        /// A result is skipped when its character's Job is not a Student or has no TargetMajor.
        /// </summary>
        public static void exam_pass(SchoolExamResult schoolExamResult)
        {
            Dictionary<int, (int pass, int total)> dict = new Dictionary<int, (int pass, int total)>();

            float getPassRate(int key)
            {
                // A difficulty with no counted students gives 0 instead of dividing by zero.
                if (!dict.TryGetValue(key, out var tuple) || tuple.total == 0)
                    return 0;

                // Example: 3 passes out of 4 students at one difficulty gives 0.75.
                return tuple.pass / (float)tuple.total;
            }

            foreach (var result in schoolExamResult.PassedResults.Concat(schoolExamResult.FailResults))
            {
                var student = result.character.Job as Student;
                if (student == null || student.TargetMajor == null)
                    continue;

                var lv = student.TargetMajor.difficulty;

                // For a missing key, tuple stays at its default (0, 0), so the first result for a
                // level starts counting from zero.
                dict.TryGetValue(lv, out var tuple);
                // The pass count follows result.IsPass, not which list the result came from.
                dict[lv] = (tuple.pass + (result.IsPass ? 1 : 0), tuple.total + 1);
            }

            exam_pass(
                getPassRate(1),
                getPassRate(2),
                getPassRate(3),
                getPassRate(4),
                getPassRate(5));
        }
        
        public static void exam_pass()
        {
            // Computes the current school exam result and reports it through the overload above.
            var result = Module<ExaminationModule>.Instance.CalculateSchoolExamResult();
            exam_pass(result);
        }
        
        /// <summary>
        /// Has no [Event] attribute, so the name sent is always the method name "UI_use".
        /// </summary>
        public static void UI_use(string UIID , int UIID_times , float UIID_Stay) 
        {
            var parameters = GetCommonParametersDict();
            TryAddParameter(parameters, "UIID", UIID);
            TryAddParameter(parameters, "UIID_times", UIID_times);
            TryAddParameter(parameters, "UIID_Stay", UIID_Stay);
            ExecuteEventByCaller(parameters);
        }

        public static void facility_build(long facility_ID,int facility_Num)
        {
            var parameters = GetCommonParametersDict();
            // facility_ID is sent as a string, while the other IDs in this class are sent as
            // numbers.
            TryAddParameter(parameters, "facility_ID", facility_ID.ToString());
            TryAddParameter(parameters, "facility_Num", facility_Num);
            ExecuteEventByCaller(parameters);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// The common parameters below are read into every event by GetCommonParametersDict.
        /// </summary>
        [CommonParameter]
        public static long AID => Module<GameModeModule>.Instance.StartGameTime;
        /// <summary>
        /// Current UTC time in epoch seconds, taken when the event dictionary is built.
        /// </summary>
        [CommonParameter]
        public static string UTCTimeStamp => DateTime.UtcNow.ToTimestamp();
        [CommonParameter]
        public static string graphicsCard => SystemInfo.graphicsDeviceName;
        /// <summary>
        /// Unity reports system memory in megabytes; it is sent as a string.
        /// </summary>
        [CommonParameter]
        public static string Memory => SystemInfo.systemMemorySize.ToString();
        [CommonParameter]
        public static string cpu => SystemInfo.processorType;

        /// <summary>
        /// Game time converted to days; the int cast drops the fraction, so 2.9 days becomes 2.
        /// </summary>
        [CommonParameter]
        public static int play_day => (int)new GameTimeSpan(Module<TimeModule>.Instance.GameDateTime.Ticks).TotalDays;
        /// <summary>
        /// Falls back to 0 when the school module instance is null.
        /// </summary>
        [Parameter]
        public static int school_level =>
            Module<SchoolModule>.Instance?.schoolLv ?? 0;
        /// <summary>
        /// Sums the StaffSubModule salary of every teacherList entry whose Job is a Teacher and
        /// skips the rest.
        /// </summary>
        [Parameter]
        public static int teacher_maintenance
        {
            get
            {
                var total = 0;
                foreach (var character in Module<CharacterModule>.Instance.TeacherSubModule.teacherList)
                {
                    var teacher = character.Job as Teacher;
                    if (teacher == null)
                        continue;

                    var salary = Module<CharacterModule>.Instance.StaffSubModule.GetSalary(teacher);
                    total += salary;
                }

                return total;
            }
        }
        /// <summary>
        /// Sum of maintenanceCost over all map facilities; 0 when there are none.
        /// </summary>
        [Parameter]
        public static int facilities_maintenance
        {
            get
            {
                var total = 0;
                foreach (var (id, facility) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
                {
                    total += facility.maintenanceCost;
                }

                return total;
            }
        }
        /// <summary>
        /// Adds count times fee for keys 1 to 3. The count uses key i while the fee lookup uses
        /// index i - 1, so 10 students at key 1 with a fee of 200 at index 0 add 2000.
        /// </summary>
        [Parameter]
        public static int student_tuition
        {
            get
            {
                var total = 0;
                for (var i = 1; i <= 3; i++)
                {
                    var count = Module<CharacterModule>.Instance.StudentSubModule.GetStudentCount(i);
                    var fee = Module<SchoolModule>.Instance.GetTuitionFeePerStudent(i - 1);
                    total += count * fee;
                }

                return total;
            }
        }
        /// <summary>
        /// Adds the DailyIncome of the first BusinessStatusWidget in each Organization's modules;
        /// entries of another type, without modules or without that widget add nothing.
        /// </summary>
        [Parameter]
        public static int shop_income
        {
            get
            {
                var total = 0;
                foreach (var (orgId, org) in Module<OrganizationModule>.Instance.OrganizationDict)
                {
                    if (org is Organization organization &&
                        organization.modules != null)
                    {
                        var status = organization.modules.FirstT<BusinessStatusWidget>();
                        if (status != null)
                            total += status.DailyIncome;
                    }
                }

                return total;
            }
        }
        [Parameter]
        public static int event_budget
        {
            get
            {
                return 0;
            }
        }
        [Parameter]
        public static int research_point =>(int)Module<TechnologyModule>.Instance.TotalResearchPoint;
        [Parameter]
        public static int student_number => Module<CharacterModule>.Instance.StudentSubModule.studentList.Count;

        [Parameter]
        public static int teacher_number => Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count;
        [Parameter]
        public static int exam_times => Module<ExaminationModule>.Instance.ExamCount;

        /// <summary>
        /// Average teaching ability of culture teachers; the three properties below do the same for
        /// their categories.
        /// </summary>
        [Parameter]
        public static float culture_point => GetTeacherAveAbility(CategoryType.culture);

        [Parameter]
        public static float science_point => GetTeacherAveAbility(CategoryType.science);
        
        [Parameter]
        public static float art_point => GetTeacherAveAbility(CategoryType.arts);
        
        [Parameter]
         public static float sport_point => GetTeacherAveAbility(CategoryType.sports);


         /// <summary>
         /// Averages TeachingAbility.Value over teachers whose CategoryType matches; two such
         /// teachers at 60 and 80 give 70. Returns 0 when none match, avoiding a division by zero.
         /// </summary>
         private static float GetTeacherAveAbility(CategoryType categoryType)
         {
             float total = 0;
             int teacherCount = 0; 
             foreach (var character in Module<CharacterModule>.Instance.TeacherSubModule.teacherList)
             {
                 var teacher = character.Job as Teacher;
                 if (teacher != null && teacher.CategoryType == categoryType)
                 {
                     total += teacher.TeachingAbility.Value; 
                     teacherCount++; 
                 }
             }

             if (teacherCount <= 0)
             {
                 return 0;
             }

             return total / teacherCount; 
         }
        
        #endregion
    }
}
