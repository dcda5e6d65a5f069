/*
 * Each time the object is enabled, writes the app version into the text field, formatted by
 * GameVersionUtil when it parses and shown raw otherwise.
 */
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GameVersionDisplay : MonoBehaviour
    {
        [SerializeField] TMP_Text versionTxt;

        private void OnEnable()
        {
            if(GameVersionUtil.TryConvert2Version(Application.version, out var v))
            {
                versionTxt.text = GameVersionUtil.ToDisplayString(v);
            }
            else
            {
                versionTxt.text = Application.version;
            }
        }
    }
}
