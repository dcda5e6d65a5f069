/*
 * Base for effects that act on characters at a position, on followed targets, or from item use.
 * Subclasses implement Invoke for one character. The area overload picks characters near the
 * position that pass the condition, up to maxCount, and either calls Invoke per character or hands
 * the whole list to InvokeGroup when isGroupEffect is true. The display members return neutral
 * defaults, and the text comes from getEventMessage with no character.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    [I18nText]
    public abstract class CharacterEventEffect : PositionEventEffect, I_Effect, I_DisplayableItem, I_Tipsable, FollowableEventEffect, FollowableLinkEventEffect
    {
        public int maxCount;

        public ConditionSelecter condition;

        public abstract void Invoke(CharacterEntity character);

        public virtual string getEventMessage(CharacterEntity character)
        {
            return "";
        }

        protected virtual bool isGroupEffect { get { return false; } }

        public override void Invoke(Vector3 position, float range)
        {
            var cs = new List<CharacterEntity>();
            // The nearby query takes a size vector with height 1. The exact range is checked
            // afterwards by distance, so a character found by the query but farther than range is
            // skipped.
            Module<CharacterModule>.Instance.GetNearbyCharacter(position, new Vector3(range, 1, range), cs);//先获取范围内的所有角色

            var affectedCount = 0;
            if (isGroupEffect)
            {
                var cnd = condition.Condition;
                cs.RemoveAll((c) =>
                {
                    return Vector3.Distance(c.Position, position) > range;
                });
                if (cnd != null)
                {
                    cs.RemoveAll((c) =>
                    {
                        return !cnd.CheckCondition(c).Item1;
                    });
                }
                // For a group effect, the list is cut to its first maxCount entries in query
                // order; for example, 5 matches with maxCount 3 keep the first 3. InvokeGroup then
                // gets them in one call, and the default implementation does nothing.
                if (cs.Count > maxCount)
                {
                    cs.RemoveRange(maxCount, cs.Count - maxCount);
                }
                InvokeGroup(cs);
                return;
            }
            // For a single effect, characters are taken in query order and the loop stops once
            // maxCount of them have been affected.
            foreach (var item in cs)
            {
                if (condition.Condition == null ||
                    condition.Condition.CheckCondition(item).Item1)
                {
                    if (Vector3.Distance(item.Position, position) <= range)//作用范围内
                        //////下面的是作用单个角色的效果
                    {
                        Invoke(item);
                        affectedCount++;
                        if (affectedCount >= maxCount) //只能作用指定的次数
                            break;
                    }
                }
            }
        }
        protected virtual void InvokeGroup(List<CharacterEntity> characters)
        {
            return;
        }

        public virtual string GetText()
        {
            return getEventMessage(null);
        }

        public virtual int GetValue()
        {
            return 0;
        }

        public virtual float GetPriority()
        {
            return 0;
        }

        public virtual Sprite GetIcon()
        {
            return SpriteTable.GetSprite(getEventIcon);
        }

        public virtual int GetPeopleCount()
        {
            return 0;
        }

        public virtual void SetValue(float value)
        {
        }

        public virtual string GetTextWithSprite()
        {
            return GetText();
        }

        /// <summary>
        /// Only CharacterEntity targets are acted on; the two-target and item overloads pass each
        /// target here and ignore the item.
        /// </summary>
        public virtual void Invoke(I_FollowableTarget target)
        {
            if (target is CharacterEntity entity)
            {
                Invoke(entity);
            }
        }

        public virtual void InvokeFromItem(I_FollowableTarget target, GameItemInstance useItem)
        {
            Invoke(target);
        }

        public virtual void Invoke(I_FollowableTarget target1, I_FollowableTarget target2)
        {
            Invoke(target1);
            Invoke(target2);
        }

        public virtual void InvokeFromItem(I_FollowableTarget target1, I_FollowableTarget target2, GameItemInstance useItem)
        {
            Invoke(target1, target2);
        }
    }
}
