/*
 * Entries for a school ranking list. A shared base holds a school's name, level, rank, icons and
 * whether it is the player's school. Each subclass adds one metric and formats it as display text
 * through GetTypeValue.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.UINs
{
    public abstract class SchoolRank
    {
        public string SchoolName;
        public int SchoolLevel;
        public int Rank;

        public UnityEngine.Sprite Icon;
        public bool IsCurrentSchool;
        public UnityEngine.Sprite TypeIcon;

        /// <summary>
        /// Only the name, the current-school flag and the type icon are set here; SchoolLevel, Rank
        /// and Icon stay 0, 0 and null until a caller assigns them.
        /// </summary>
        public SchoolRank(string schoolName, bool isCurrentSchool, UnityEngine.Sprite typeIcon)
        {
            SchoolName = schoolName;
            IsCurrentSchool = isCurrentSchool;
            TypeIcon = typeIcon;
        }

        /// <summary>
        /// The base has no metric, so it returns null.
        /// </summary>
        public virtual string GetTypeValue()
        {
            return null;
        }
    }

    public class SchoolRankPassRate : SchoolRank
    {
        public float Rate;

        public SchoolRankPassRate(string schoolName, bool isCurrentSchool, UnityEngine.Sprite typeIcon, float rate) : base(schoolName, isCurrentSchool, typeIcon)
        {
            TypeIcon = typeIcon;
            Rate = rate;
        }

        public override string GetTypeValue()
        {
            // Floors to a whole percent, e.g. 0.756 gives "75%" and 0.999 gives "99%".
            return $"{UnityEngine.Mathf.FloorToInt(Rate * 100)}%";
        }
    }

    public class SchoolRankScore : SchoolRank
    {
        public float Score;

        public SchoolRankScore(string schoolName, bool isCurrentSchool, UnityEngine.Sprite typeIcon, float score) : base(schoolName, isCurrentSchool, typeIcon)
        {
            TypeIcon = typeIcon;
            Score = score;
        }

        public override string GetTypeValue()
        {
            // Floors rather than rounds, so 87.9 shows as "87" and -0.5 as "-1".
            return $"{UnityEngine.Mathf.FloorToInt(Score)}";
        }
    }

    public class SchoolRankInfluence : SchoolRank
    {
        public int Influence;

        public SchoolRankInfluence(string schoolName, bool isCurrentSchool, UnityEngine.Sprite typeIcon, int influence) : base(schoolName, isCurrentSchool, typeIcon)
        {
            Influence = influence;
        }

        public override string GetTypeValue()
        {
            return $"{Influence}";
        }
    }
}
