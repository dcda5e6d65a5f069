/*
 * Abstract base for effects applied at a world position within a range. Item use goes through
 * InvokeFromItem, which by default ignores the item and calls Invoke.
 */
using ProjectSchoolNs;
using System;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    //不同的效果接口
    [I18nText(true)]
    public abstract class PositionEventEffect
    {
        //默认使用的范围
        public float defualtRange;

        //是谁使用了这个效果
        [NonSerialized]
        public object owner;

        public abstract void Invoke(Vector3 position, float range);

        public virtual string getEventMessage()
        {
            return "";
        }

        public virtual string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        /// <summary>
        /// Overrides can use the item; PutItemOnMap does so and leaves Invoke empty.
        /// </summary>
        public virtual void InvokeFromItem(Vector3 position, float range, ProjectSchoolNs.GameItemInstance useItem)
        {
            Invoke(position, range);
        }
    }
}
