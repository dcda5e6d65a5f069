using ProjectSchoolNs.UINs;
using UnityEngine;

public class SetSoftUIV2 : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Registers this object as the second soft message root on its first frame.
        FrameworkNs.Singleton<UIManager>.Instance.DynamicUIRoot.SoftMessageRootV2 = GetComponent<RectTransform>();
    }
}
