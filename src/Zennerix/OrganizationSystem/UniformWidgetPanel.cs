using System.Collections.Generic;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// 校服设置面板：打开时绑定一个 UniformWidget
    /// </summary>
    public class UniformWidgetPanel : UIPanelBase
    {
        /// <summary>
        /// 共用的空物品占位：格子显示为空
        /// </summary>
        public static readonly GameItem empty = ScriptableObject.CreateInstance<GameItem>();

        public GameItemList maleUniformList;
        public GameItemList femaleUniformList;
        public Button confirmButton;
        public Button closeButton;

        private UniformWidget uniformWidget;
        private CharacterPartGroup maleUniform;
        private CharacterPartGroup femaleUniform;

        public UniformWidget UniformWidget => uniformWidget;

        protected override void Awake()
        {
            base.Awake();
            confirmButton.onClick.AddListener(Confirm);
            closeButton.onClick.AddListener(() => UI_Main.Instance.PopState(this));
        }

        /// <summary>
        /// Lists the unlocked suits of each sex, as the school settings do, and selects the class's own suits, or the
        /// school's while the class has not changed its uniform.
        /// </summary>
        public void SetData(UniformWidget uniformWidget)
        {
            this.uniformWidget = uniformWidget;
            maleUniform = null;
            femaleUniform = null;
            maleUniformList.OnSelectItem = item => maleUniform = (CharacterPartGroup)item;
            femaleUniformList.OnSelectItem = item => femaleUniform = (CharacterPartGroup)item;

            var maleUniforms = new List<GameItem>();
            var femaleUniforms = new List<GameItem>();
            foreach (var group in ClothModule.Instance.unlockSet)
            {
                if (group.male)
                {
                    maleUniforms.Add(group);
                }

                if (group.female)
                {
                    femaleUniforms.Add(group);
                }
            }

            var maleSuitID = uniformWidget.hasChanged ? uniformWidget.maleConfig.suit : SchoolModule.Instance.maleSuitID;
            var femaleSuitID = uniformWidget.hasChanged ? uniformWidget.femaleConfig.suit : SchoolModule.Instance.femaleSuitID;
            maleUniformList.SetData(maleUniforms, false);
            maleUniformList.SetCurrentSelectItem(maleUniforms.Find(x => x.Id == maleSuitID));
            femaleUniformList.SetData(femaleUniforms, false);
            femaleUniformList.SetCurrentSelectItem(femaleUniforms.Find(x => x.Id == femaleSuitID));
        }

        /// <summary>
        /// The chosen suits become the class's uniform, and the class's students who may change clothes put on the one of
        /// their sex; from then on the school's uniform no longer reaches them (UISchoolConfigPanel.ConfirmInGame).
        /// </summary>
        private void Confirm()
        {
            UI_Main.Instance.PopState(this);
            if (maleUniform == null || femaleUniform == null)
            {
                return;
            }

            uniformWidget.maleConfig.suit = maleUniform.Id;
            uniformWidget.femaleConfig.suit = femaleUniform.Id;
            uniformWidget.hasChanged = true;

            foreach (CharacterEntity entity in ((Class)uniformWidget.organization).GetAllStudents())
            {
                uniformWidget.Dress(entity);
            }
        }
    }
}
