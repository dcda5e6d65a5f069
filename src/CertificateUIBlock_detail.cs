/*
 * Shows one staff member's certificate in detail. SetData looks up the certificate's data by id
 * and passes it to a small icon block. It then fills a progress image, switches the slider and
 * "get" objects by state, tints the background and sets the name. While enabled, the block listens
 * to the cultivation module's certification event and reruns SetData only when the event is about
 * the same staff member and the same certificate. It can also build a tips popup from the stored
 * staff and certificate.
 */
using FrameworkNs;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ProjectSchoolNs;

public class CertificateUIBlock_detail : MonoBehaviour, I_Tipsable
{
    public CertificateUIBlock_small certificateUIBlock_Small;
    public TextMeshProUGUI nameText;
    public TipsBlock certificateTips;

    public GameObject sliderObject;
    public GameObject getObject;

    public Image value;
    public Image BG;

    private Staff staff;
    private CertificateData current;

    public bool Tipsable
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The subscription here is removed again in OnDisable, so a hidden block stops reacting to
    /// certification changes.
    /// </summary>
    private void OnEnable()
    {
        Module<CultivationModule>.Instance.OnStuffModifyCertification+=OnStuffModifyCertification;
    }

    private void OnDisable()
    {
        Module<CultivationModule>.Instance.OnStuffModifyCertification -= OnStuffModifyCertification;
    }

    /// <summary>
    /// Each guard drops an event that does not concern this block. current is null until SetData
    /// has run once, so events that arrive before that are ignored.
    /// </summary>
    void OnStuffModifyCertification(Staff s, CertificateItem a)
    {
        if (s==null)
        {
            return;
        }
        if (staff!=s)
        {
            return;
        }
        if (current==null)
        {
            return;
        }
        if (current.Id!=a.CertificateId)
        {
            return;
        }

        SetData(staff, a);
     
    }
  
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    /// <summary>
    /// With no staff assigned yet there is nothing to describe, so no popup object is created.
    /// </summary>
    public GameObject GetTipsData()
    {
        if (staff==null)
        {
            return null;
        }
        GameObject gameObject = Zennerix.ObjectTable.GetUIDataInstance("CertificateTips", UILayer.MiddleUI);
        gameObject.GetComponent<CertificateTips>().SetData(staff, current);
        return gameObject;
    }

    public void SetData(Staff staff, CertificateItem item)
    {
        this.staff = staff;
        // The lookup's success result is not checked; current simply receives whatever the module
        // returns for this id.
        Module<CultivationModule>.Instance.TryGetCertificateData(item.CertificateId, out current);
        // The small block gets a fresh item that carries only the state, not the value.
        certificateUIBlock_Small.SetData(current,new CertificateItem(){State = item.State});
        // The bar shows how far Value has progressed toward the certificate's Capacity.
        value.fillAmount = item.Value / current.Capacity;
        sliderObject.SetActive(item.State == CertificateState.Cultivable);
        getObject.SetActive(item.State == CertificateState.Unlock);
        // Only Unlock gets the good key colour, passed with 0.6; Cultivable and every other state
        // fall back to ModuleBG.
        BG.color = item.State switch
        {
            CertificateState.Cultivable => ColorPlatteUtil.GlobalTable.ModuleBG,
            CertificateState.Unlock => ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.6f),
            _ => ColorPlatteUtil.GlobalTable.ModuleBG,
        };
        // The name label is optional, so a layout without it still works.
        if (nameText)
        {
            nameText.text = current.GetCertificateName();
        }
        

    }
}
