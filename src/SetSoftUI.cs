using ProjectSchoolNs.UINs;
using UnityEngine;

public class SetSoftUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Registers this object as the soft message root once, on its first frame.
        FrameworkNs.Singleton<UIManager>.Instance.DynamicUIRoot.SoftMessageRoot = GetComponent<RectTransform>();
    }
}
