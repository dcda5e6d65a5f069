/*
 * Titled container for a group of binding elements. Each NewElement call instantiates a fresh copy
 * of the element prefab under elementRoot, and SetData only sets the title.
 */
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs.InputNs
{
    /// <summary>
    /// 按键按钮组
    /// </summary>
    public class InputBindElementGroup : MonoBehaviour
    {
        [SerializeField] private TMP_Text txt;
        [SerializeField] private Transform elementRoot;
        [SerializeField] private InputBindElement inputBindElementPrefab;

        public InputBindElement NewElement()
        {
            return Instantiate(inputBindElementPrefab, elementRoot);
        }

        public void SetData(string title)
        {
            txt.text = title;
        }
    }
}
