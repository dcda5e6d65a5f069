/*
 * Shows one certificate effect row, an icon drawn at its sprite's native size next to a text line,
 * filled through the string and sprite SetData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.CertificateNs;
using Zennerix.School.CertificateSystem;



public class CertificateEffectBlock : MonoBehaviour
{
    public Image effectIcon;

    public TextMeshProUGUI effectText;

    public void SetData(CertificateData certificateData, CertificateItem certificateItem)
    {

    }

    public void SetData(string content, Sprite sprite)
    {
        effectIcon.sprite = sprite;

        effectIcon.SetNativeSize();

        effectText.text = content;
    }

}
