using ProjectSchoolNs.UINs;
using UnityEngine;

public class SetSoftVideoUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Stays null if this object has no RectTransform.
        FrameworkNs.Singleton<UIManager>.Instance.DynamicUIRoot.SoftVideoRoot = this.transform as RectTransform;
    }
}
