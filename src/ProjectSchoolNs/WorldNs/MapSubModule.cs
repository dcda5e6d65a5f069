/*
 * Base for map sub modules. The public save, load, load-completed, clean and size-setup methods
 * each forward to a protected virtual hook that does nothing unless a subclass overrides it.
 * OnShowMap and OnHideMap are public virtual hooks with empty defaults.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.WorldNs.PersistentNs;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    ///    地图子模块
    /// </summary>
    public abstract class MapSubModule : SubModule<MapModule>
    {
        /// <summary>
        /// 保存到MapPO
        /// </summary>
        public void SaveToMapPO(Map_PO mapPO)
        {
            // Exceptions from a sub module's save are logged and swallowed, so one failing module
            // does not stop the caller, though its part of mapPO may be incomplete.
            try
            {
                OnSaveToMapPO(mapPO);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// 根据MapPO加载
        /// </summary>
        public void LoadFromMapPO(Map_PO mapPO)
        {
            // Unlike saving, exceptions here are not caught and reach the caller.
            OnLoadFromMapPO(mapPO);
        }


        /// <summary>
        /// 地图加载完成回调
        /// </summary>
        public void LoadMapCompleted()
        {
            OnLoadMapCompleted();
        }

        /// <summary>
        /// 清理地图
        /// </summary>
        public void CleanMap()
        {
            OnCleanMap();
        }

        /// <summary>
        /// 尺寸初始化
        /// </summary>
        public void InitMapSize(Vector3Int mapSize)
        {
            OnInitMapSize(mapSize);
        }

        
        protected virtual void OnInitMapSize(Vector3Int mapSize)
        {
            
        }
        
        protected virtual void OnCleanMap()
        {
        }

        protected virtual void OnSaveToMapPO(Map_PO mapPO)
        {
        }

        protected virtual void OnLoadFromMapPO(Map_PO mapPO)
        {
        }

        protected virtual void OnLoadMapCompleted()
        {
        }

        public virtual void OnShowMap()
        {
        }
        
        public virtual void OnHideMap()
        {
        }
    }
}
