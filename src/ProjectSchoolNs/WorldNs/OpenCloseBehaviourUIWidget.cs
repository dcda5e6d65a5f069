/*
 * Inspector widget whose toggle shows and sets an OpenCloseBehaviour's open state and follows
 * automatic changes through OnAutoOpenClose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.WorldNs
{
    public class OpenCloseBehaviourUIWidget : FurnitureBehaviourUI
    {
        public SettingElement_toggle open;
        public SettingElement_toggle autoControl;

        /// <summary>
        /// Assumes data is an OpenCloseBehaviour; the cast throws for other types.
        /// </summary>
        private OpenCloseBehaviour current
        {
            get
            {
                return (OpenCloseBehaviour)this.data;
            }
        }


        public override void SetData(FurnitureBehaviour data)
        {
            if (data == null)
                return;

            base.SetData(data);
            // The toggle starts at the current state and calls OnValueChanged when the user flips
            // it.
            open.SetData(FrameworkNs.Framework.I18nMgr.GetText("开启", null), current.isOpen, OnValueChanged);
            if (current != null)
            {
                // Removing before adding avoids a duplicate handler when SetData is called again
                // for the same behaviour.
                current.OnAutoOpenClose -= AutoCheck;
                current.OnAutoOpenClose += AutoCheck;
            }
        }

        private void AutoCheck()
        {
            // Updates the toggle without notifying, so an automatic change does not call Open or
            // Close again.
            open.settoggle.SetIsOnWithoutNotify(current.isOpen);
        }

        private void OnValueChanged(bool arg0)
        {
            if (arg0)
            {
                current.Open();
            }
            else
            {
                current.Close();
            }
        }

        private void OnDisable()
        {
            if(current != null)
            {
                current.OnAutoOpenClose -= AutoCheck;
            }
        }
    }
}
