/*
 * Maps a character mod's Job string to one of three profession data types and the JSON file each
 * one is stored in. Reading picks the file from the Job string, while writing picks it from the
 * runtime type of the data and updates Job to match. CreateDefaultProfessionModData supplies
 * starting values for a new job.
 */
using FrameworkNs.Serializtion;

namespace ProjectSchoolNs.CharacterNs
{
    public static class ProfessionModDataUtil
    {
        public const string StudentDataPathConst = "Student.json";

        public const string TeacherDataPathConst = "Teacher.json";

        public const string StaffDataPathConst = "Staff.json";

        /// <summary>
        /// Returns null when characterModData is null or Job is not exactly Student, Teacher or
        /// Staff; the match is case-sensitive.
        /// </summary>
        public static ProfessionModData GetProfessionModData(CharacterModAsset characterModAsset, CharacterModData characterModData)
        {
            if (characterModData != null)
            {
                switch (characterModData.Job)
                {
                    case "Student":
                        return characterModAsset.FromJsonFile<StudentModData>(StudentDataPathConst);
                    case "Teacher":
                        return characterModAsset.FromJsonFile<TeacherModData>(TeacherDataPathConst);
                    case "Staff":
                        return characterModAsset.FromJsonFile<StaffModData>(StaffDataPathConst);
                }
            }
            return null;
        }

        public static void SetProfessionModData(CharacterModAsset characterModAsset, CharacterModData characterModData, ProfessionModData professionModData)
        {
            if (characterModData != null)
            {
                characterModData.Job = GetProfessionTypeString(professionModData);
            }
            // The path is chosen by the runtime type of professionModData, and the data is written
            // even when characterModData is null.
            characterModAsset.ToJsonFile(
                professionModData switch
                {
                    StudentModData => StudentDataPathConst,
                    TeacherModData => TeacherDataPathConst,
                    StaffModData => StaffDataPathConst,
                    _ => null
                },
                professionModData
            );
        }

        /// <summary>
        /// Returns null for null or for any other ProfessionModData type.
        /// </summary>
        public static string GetProfessionTypeString(ProfessionModData professionModData)
        {
            return professionModData switch
            {
                StaffModData => "Staff",
                StudentModData => "Student",
                TeacherModData => "Teacher",
                _ => null
            };
        }

        /// <summary>
        /// Unknown or differently cased strings give null. Students start at grade 1, teachers get
        /// four abilities at 5, and staff get a single cultivating ability at 5.
        /// </summary>
        public static ProfessionModData CreateDefaultProfessionModData(string jobTypeString)
        {
            return jobTypeString switch
            {
                "Student" => new StudentModData
                {
                    Grade = 1
                },
                "Teacher" => new TeacherModData
                {
                    Abilities = new SerializableValueTuple<StaffAbilityType, float>[]
                    {
                        new SerializableValueTuple<StaffAbilityType, float>(StaffAbilityType.CultivatingAbility, 5f),
                        new SerializableValueTuple<StaffAbilityType, float>(StaffAbilityType.TeachingAbility, 5f),
                        new SerializableValueTuple<StaffAbilityType, float>(StaffAbilityType.ResearchingAbility, 5f),
                        new SerializableValueTuple<StaffAbilityType, float>(StaffAbilityType.ManagingAbility, 5f),
                    }
                },
                "Staff" => new StaffModData
                {
                    Abilities = new SerializableValueTuple<StaffAbilityType, float>[]
                    {
                        new SerializableValueTuple<StaffAbilityType, float>(StaffAbilityType.CultivatingAbility, 5f),
                    }
                },
                _ => null
            };
        }
    }
}
