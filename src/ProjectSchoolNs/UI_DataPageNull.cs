/*
 * Has no behaviour of its own. It only exposes a static InspectorWidgetProvider built with the
 * name "DataPageNull" and the number 2.
 */
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using Newtonsoft.Json.Serialization;
using ProjectSchoolNs.WorldNs.FacilityNs;

namespace ProjectSchoolNs
{
    public class UI_DataPageNull : MonoBehaviour
    {
        public static readonly InspectorWidgetProvider<UI_DataPageNull> InspectorWidgetProvider = new InspectorWidgetProvider<UI_DataPageNull>("DataPageNull", 2);
    }
}
