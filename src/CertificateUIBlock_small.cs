/*
 * Shows a certificate as an icon on a background coloured by certificate type, and keeps the data
 * so a tips popup can be built from it. Of the two SetData overloads, the two-argument one always
 * redraws. The one-argument one skips data that is already shown and also sets the tip's override
 * text to the certificate name.
 */
using FrameworkNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CertificateUIBlock_small : MonoBehaviour, I_Tipsable
{
    public Image icon;
    public Image bg;
    public TipsBlock tips;

    public CertificateData curData;

    public bool canDrag;
    public bool isDragging;
    public bool Tipsable
    {
        get
        {
            return true;
        }
    }
   
    /// <summary>
    /// Null data returns early and leaves the previously shown icon and colour in place.
    /// </summary>
    public void SetData(CertificateData certificateData, CertificateItem certificateItem)
    {
        if (certificateData==null)
        {
            return;
        }
        curData = certificateData;
        icon.sprite = certificateData.Icon;
        bg.color = ColorPlatteUtil.GetCertificateTypeColor(certificateData.certificateType);
    }

    public GameObject GetTipsData()
    {
        // When no data has been set, no popup is created.
        if (!curData)
        {
            return null;
        }
        GameObject gameObject = Zennerix.ObjectTable.GetUIDataInstance("CertificateTips", ProjectSchoolNs.UINs.UILayer.MiddleUI);
        gameObject.GetComponent<CertificateTips>().SetData(curData);
        return gameObject;
    }
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public void SetData(CertificateData certificateData)
    {
        if (certificateData==null)
        {
            return;
        }
        // Passing the same data again does nothing, which avoids reassigning the sprite, colour
        // and tip text.
        if (certificateData==curData)
        {
            return;
        }
        curData = certificateData;
        icon.sprite = certificateData.Icon;
        bg.color = ColorPlatteUtil.GetCertificateTypeColor(certificateData.certificateType);
        // Only this overload sets the tip's override text.
        tips.OverrideTipsData=curData.GetCertificateName();
    }
}
