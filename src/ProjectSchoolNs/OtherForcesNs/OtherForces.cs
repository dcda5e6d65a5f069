/*
 * Base ScriptableObject for forces, holding the Id, localized name and description, sprites and
 * persisted relation values. InitForce must run before relation or praiseCoolDown is read. It
 * binds both to the supplied DynamicPorperty under keys made from the asset name and Id, then
 * calls the OnInitForce hook so subclasses can bind their own state. The virtual display getters
 * return the serialized data unless a subclass overrides them.
 */
using FrameworkNs;
using Zennerix.Common;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    public abstract class OtherForces : ScriptableObject
    {
        [UniqueId]
        public long Id;

        public DynamicPorpertyAgent<float> relation;    //关系等级
        public DynamicPorpertyAgent<float> praiseCoolDown;    //关系冷却值

        public I18nText ForceNameI18n;

        public I18nText DescriptionI18n;


        public Sprite ForceIcon;

        public Sprite ForceBG;

        public Sprite ForceBossIcon;
        public abstract string InspectorUIName { get; }

        public virtual string GetforceName
        {
            get
            {
                return ForceNameI18n.GetText();
            }
        }
        public virtual string GetDescription
        {
            get
            {
                return DescriptionI18n.GetText();
            }
        }
        public virtual Sprite GetforceIcon
        {
            get
            {
                return ForceIcon;
            }
        }
        public virtual Sprite GetforceBG
        {
            get
            {
                return ForceBG;
            }
        }
        public virtual Sprite GetforceBossIcon
        {
            get
            {
                return ForceBossIcon;
            }
        }

        /// <summary>
        /// The rank is derived from the current relation value, which ModifyRelation keeps between
        /// 0 and 1.
        /// </summary>
        public OtherForcesRelationRank relationRank => (OtherForcesRelationRank)GameMathTools.GetLevelRank(relation.value);
        public float Relation => relation.value;

       
        public virtual void SetInspectorData(UIPanelBase panel)
        {
            ((OtherForceInspector)panel).SetData(this);
        }

        public void InitForce(DynamicPorperty data)
        {
            relation = new DynamicPorpertyAgent<float>(data,
               $"{name}{Id}_relation",0.3f);
            praiseCoolDown = new DynamicPorpertyAgent<float>(data,
              $"{name}{Id}_praiseCoolDown", 0f);
            OnInitForce(data);
        }
        public void Release()
        {
            OnReleaseForce();
        }
        public void ModifyRelation(float value)
        {
            relation.value += value; 
            // Clamped after adding: 0.9 plus 0.3 stores 1, and 0.2 minus 0.5 stores 0.
            relation.value = Mathf.Clamp01(relation.value);
        }
        public void ModifypraiseCoolDown(float value)
        {
            // Unlike relation, this value is not clamped.
            praiseCoolDown.value += value; 
        }

        protected virtual void OnInitForce(DynamicPorperty dynamicPorperty)
        {

        }
        protected virtual void OnReleaseForce()
        {

        }

    }
}
