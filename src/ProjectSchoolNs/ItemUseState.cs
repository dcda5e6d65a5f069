/*
 * Keeps a panel following the mouse and shows the character bag stack for the item passed to
 * SetData. Each frame, the pivot moves to the corner facing the screen centre so the panel extends
 * away from the nearest edges. The panel then moves to the mouse position, and GameItemBlock gets
 * the first bag stack whose item matches the template.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Zennerix;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;

namespace ProjectSchoolNs
{
    public class ItemUseState : MonoBehaviour
    {
        public GameItemBlock gameItemBlock;
        GameObject go;

        void Awake()
        {
            go = gameObject;
        }

        GameItemInstance item;

        void OnEnable()
        {
            ChoosePivot();
        }

        void ChoosePivot()
        {
            // Integer division happens before the float conversion: a width of 1919 gives 959.
            float length_hoz = Screen.width / 2;
            float length_ver = Screen.height / 2;
            // Left half: pivot x is 0, so the panel extends rightward. Right half: pivot x is 1,
            // so it extends leftward.
            if (Module<InputModule>.Instance.MousePosition.x < length_hoz)
            {
                go.GetComponent<RectTransform>().pivot = new Vector2(0, go.GetComponent<RectTransform>().pivot.y);
                //左边 //只改了x为0
            }
            else
            {
                go.GetComponent<RectTransform>().pivot = new Vector2(1, go.GetComponent<RectTransform>().pivot.y);
                //右
            }

            // Lower half: pivot y is 0, so the panel extends upward. Upper half: pivot y is 1, so
            // it extends downward.
            if (Module<InputModule>.Instance.MousePosition.y < length_ver)
            {
                go.GetComponent<RectTransform>().pivot = new Vector2(go.GetComponent<RectTransform>().pivot.x, 0);
            }
            else
            {
                go.GetComponent<RectTransform>().pivot = new Vector2(go.GetComponent<RectTransform>().pivot.x, 1);
            }

        }
        // Update is called once per frame
        void Update()
        {

            ChoosePivot();
            
            go.transform.position = Module<InputModule>.Instance.MousePosition;
            var bags = UI_Main.Instance.schoolBag.GetCharacterBagItem();
            // SetData must run before the first Update, because item.template is read here.
            // FirstOrDefault passes null when the bag has no matching stack.
            gameItemBlock.SetData(bags.FirstOrDefault(stack => { return stack.GameItem == item.template; }));
        }

        public void SetData(GameItemInstance instacne)
        {
            item = instacne;
        }
    }
}
