/*
 * Tips block that shows a certificate through a small certificate block that is always drawn
 * unlocked. The name label is coloured by context. One overload checks whether a character's
 * Teacher job has the certificate function. Another checks whether the certificate is in a
 * requirement list. A third hides the name. The hover tip is the certificate name.
 */
using System.Linq;
using Zennerix.CharacterSystem;
using Zennerix.School.CertificateSystem;
using ProjectSchoolNs.CertificateNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using Zennerix.SemesterSystem;
using Sirenix.Utilities;

public class TechnologyCertificateBlock : MonoBehaviour, I_Tipsable
{
    public CertificateUIBlock_small certificateUIBlock_Small;
    public TextMeshProUGUI nameText;
    CertificateData current;
    public bool Tipsable => true;

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData()
    {
        if (current != null)
        {
            return TipsUtility.GetTextTips(current.GetCertificateName());
        }
        // Returns null until any SetData overload has run.
        return null;
    }

    public void SetData(CharacterEntity character, CertificateData data)
    {
        // The unlocked state is passed regardless of the character's real certificate state.
        certificateUIBlock_Small.SetData(data, new CertificateItem() { State = CertificateState.Unlock });
        current = data;
        if (nameText)
        {
            nameText.text = data.GetCertificateName();
        }
        // The good colour appears only when the character's job is a Teacher with a function for
        // this certificate Id. A null character, another job or no matching function gives the bad
        // colour.
        if (character != null)
        {
            if (character.Job is Teacher teacher && teacher.HasCertificateFunction(data.Id))
            {
                nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
            }
            else
            {
                nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
        }
        else
        {
            nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
        }
    }

    public void SetData(CertificateData data, long[] requirements)
    {
        certificateUIBlock_Small.SetData(data, new CertificateItem() { State = CertificateState.Unlock });
        current = data;
        if (nameText)
        {
            nameText.text = data.GetCertificateName();
        }
        // Listed certificates are shown in good. Unlisted ones, and a null list, use normal rather
        // than bad.
        if (requirements != null && requirements.Contains(data.Id))
        {
            nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
        }
        else
        {
            nameText.color = ColorPlatteUtil.GlobalTable.KeyColor_normal;
        }
    }
    public void SetData(CertificateData data)
    {
        certificateUIBlock_Small.SetData(data, new CertificateItem() { State = CertificateState.Unlock });
        current = data;
        if (nameText)
        {
            nameText.text = data.GetCertificateName();
        }
        // This overload hides the name label entirely, so only the small block and the hover tip
        // name remain.
        nameText.gameObject.SetActive(false);
    }
}
