/*
 * Owns one red point under one name and toggles its registration with RedPointManager through Set.
 * Setting true adds the point and setting false removes it, while setting the value it already has
 * does nothing, so this object never adds the point twice. Clear is the same as setting false.
 */
using FrameworkNs;
using FrameworkNs.RedPointNs;

namespace ProjectSchoolNs.RedPointNs
{
    public class RedPointHandler
    {
        private bool isSet;
        private IRedPoint redPoint;
        private string fullName;

        public string FullName => fullName;

        public RedPointHandler(IRedPoint redPoint, string fullName)
        {
            this.redPoint = redPoint;
            this.fullName = fullName;
        }

        public RedPointHandler(IRedPoint redPoint, string format, params object[] objects)
        {
            this.redPoint = redPoint;
            // The name is formatted once. For example, format "Mail.{0}" with 5 gives "Mail.5".
            fullName = string.Format(format, objects);
        }

        public bool Set
        {
            get => isSet;
            set {
                if (isSet == value) return;

                isSet = value;
                if (isSet) {
                    Singleton<RedPointManager>.Instance.AddRedPoint(fullName, redPoint);
                }
                else {
                    Singleton<RedPointManager>.Instance.RemoveRedPoint(fullName, redPoint);
                }
            }
        }

        public void Clear()
        {
            Set = false;
        }
    }
}
