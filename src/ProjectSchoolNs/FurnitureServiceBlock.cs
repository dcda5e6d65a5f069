/*
 * Fills one icon-and-text line describing what a piece of furniture provides, checking cases in a
 * fixed priority. The order is a range field from FacilityServiceModule, then resource supply,
 * then resource demand, then a facility service with optional capacity. The first case that
 * matches sets the text and icon and shows the block; if none matches, the block is hidden. The
 * course overload shows a course's name and icon instead.
 */
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class FurnitureServiceBlock : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI serviceName;

        [SerializeField]
        TipsBlock tips;

        [SerializeField]
        Image serviceIcon;

        public void SetData(Furniture furniture)
        {
            // A range field takes priority over every other case. The range is cast to int, so 3.7
            // shows as 3.
            if (Module<FacilityServiceModule>.Instance.furnitureRangeFieldDict.TryGetValue(furniture.Id,out var rangeLayer))
            {

                var name = rangeLayer.NameI18n.GetText();
                var range = (int)furniture.overrideServiceRange;
                serviceName.text = Framework.I18nMgr.GetFormartText("key服务范围","{0}范围：{1}", name, range);
                serviceIcon.sprite = rangeLayer.icon;
                gameObject.SetActive(true);
                return;
            }


            // Looks the service up by furniture id first, then falls back to the service this
            // furniture adds capacity to. The result is used only if neither resource branch
            // returns first.
            if (!Module<FacilityServiceModule>.Instance.furnitureServiceDict.TryGetValue(furniture.Id, out var service))
            {
                Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(furniture.addCapacityToService,out service);
            }

            if (furniture.isResourceProvider)
            {
                Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.TryGetValue(furniture.provideResourceType,out var runtimeData);
                // The resource layer supplies both the display name and the icon.
                var layer = runtimeData.layer;
                var name = layer.NameI18n.GetText();
                var count = furniture.provideResourceCount ;
                serviceName.text = Framework.I18nMgr.GetFormartText("key供应数量","{0}供应：+{1}",name,count);
                serviceIcon.sprite = layer.icon; 
                gameObject.SetActive(true);
                return;
            }

            if (furniture.isResourceConsumer)
            {
                Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.TryGetValue(furniture.consumeResourceType, out var runtimeData);
                var layer = runtimeData.layer;
                var name = layer.NameI18n.GetText();
                var count = furniture.consumeResourceCount; 
                serviceName.text = Framework.I18nMgr.GetFormartText("key需要供应","{0}需求：{1}", name, count); 
                // Only the demand line sets a text color, using the palette's bad key color.
                serviceName.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                serviceIcon.sprite = layer.icon;
                gameObject.SetActive(true);
                return;
            }

            // The service converts to bool here, so the block is shown only when a service was
            // found.
            gameObject.SetActive(service);

            if (!service) return;

            // A positive capacity adds the "+n" form; otherwise only the service name is shown.
            if (furniture.serviceCapacity > 0)
            {
                serviceName.text = Framework.I18nMgr.GetFormartText("key服务供应量","提供服务：{0}+{1}", service.NameI18n.GetText(), furniture.serviceCapacity);
            }
            else
            {
                serviceName.text = Framework.I18nMgr.GetFormartText("提供服务：{0}", "提供服务：{0}", service.NameI18n.GetText());
            }
            serviceIcon.sprite = service.icon;
        }
        
        /// <summary>
        /// This overload leaves active state to the caller and sets only the name and icon.
        /// </summary>
        public void SetData(Course course)
        {
            
            serviceName.text = course.GetCourseName();

            serviceIcon.sprite = course.icon;
        }

    }
}
