/*
 * Serializable title settings for a table box; GetCapacity is assigned at runtime and is not
 * serialized.
 */
using FrameworkNs.UINs;
using System;

namespace ProjectSchoolNs.UINs.TableBoxNs
{
    [Serializable]
    public class TableBoxTitleContext
    {
        public TableBoxTitleDisplay TitleDisplay;
        public string TitleFormart;
        [NonSerialized] public Func<int> GetCapacity;
    }
}
