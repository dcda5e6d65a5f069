/*
 * Works out, once per update, where the pointer points on the map, or where the screen center
 * points when a gamepad is active. It casts a camera ray, shifts it by SPOffset and intersects it
 * with two horizontal planes: one at a height derived from the current floor and one at y = 0.
 * Both hits are converted into grid positions, and other code reads them from the public members.
 */
using Zennerix;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.WorldNs
{
    public class MapInputSubModule : MapSubModule, IUpdatable
    {
        /// <summary>
        /// 获取当前渲染层上的网格坐标
        /// </summary>
        public Vector3Int mouseGridPosition { get; private set; }

        /// <summary>
        /// 获取当前渲染层上的世界坐标
        /// </summary>
        public Vector3 worldMousePosition { get; private set; }
        
        /// <summary>
        /// 获取地面层上的世界坐标
        /// </summary>
        public Vector3 worldMousePositionGround { get; private set; }
        

        /// <summary>
        /// Grid cell under the pointer on the ground plane, with y clamped to 0 or above.
        /// </summary>
        public Vector3Int mouseGridPositionGround;

        public Vector3 mouseGridCenterPosition;

        /// <summary>
        /// 获取当前渲染层上的世界矿中心点坐标
        /// </summary>
        public Vector3 mousePosition;


        /// <summary>
        /// 鼠标射线
        /// </summary>
        public Ray mouseRay;


        /// <summary>
        /// 自动根据所在层设置Pivot偏移
        /// </summary>
        public Vector3 SPOffset;

        /// <summary>
        /// Runs only through OnUpdate. Each value below depends on the ray or the hit positions
        /// computed before it, so the steps must stay in this order.
        /// </summary>
        private void Update()
        {
        
            //判断当前设备输入设备
            if (InputUtil.IsGamepad(Singleton<FocusManager>.Instance.InputDeviceType))
            {
                //如果是手柄的话，就输入为屏幕中心位置
                mouseRay =
                    Module<CameraModule>.Instance.ScreenPointToRay(new Vector3(x: Screen.width / 2f, y: Screen.height / 2f));
            }
            else
            {
                //获取真实鼠标位置
                mouseRay =
                    Module<CameraModule>.Instance.ScreenPointToRay(
                        PixelPerfactHelper.GetRealScreenPos(
                            Module<InputModule>.Instance.MousePosition));
            }
        
            // The offset moves the ray origin before both plane tests, so it shifts the floor hit
            // and the ground hit alike; the floor plane's height grows with CurrentFloor.
            mouseRay.origin += SPOffset;

            //查询对应高度平面x,z平面上的世界坐标
            worldMousePosition =
                mouseRay.origin + mouseRay.direction *
                CydaLin.Kit.RayIntersectPlane(mouseRay.origin, mouseRay.direction
                    , new Vector3(0, Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor *
                                     3.535534f + 0.5f, 0), Vector3.up);
            
              worldMousePositionGround =
                mouseRay.origin + mouseRay.direction *
                CydaLin.Kit.RayIntersectPlane(mouseRay.origin, mouseRay.direction
                    , new Vector3(0, 0, 0), Vector3.up);
            
            //获取对应的格子坐标
            mouseGridPosition = TiledMapTransfrom.WorldPosToGridPosToVector3Int(worldMousePosition);
            mouseGridPositionGround = TiledMapTransfrom.WorldPosToGridPosToVector3Int(worldMousePositionGround);

            // Keeps the ground cell from getting a negative layer.
            if (mouseGridPositionGround.y <0 )
            {
                mouseGridPositionGround.y = 0;
            }
         
            // Center of the hit cell on the current floor, while mousePosition holds
            // WorldPosToGridPos's result for the same point.
            mouseGridCenterPosition = TiledMapTransfrom.WorldPosToGridPosCenterToVector3Int(worldMousePosition);

            mousePosition = TiledMapTransfrom.WorldPosToGridPos(worldMousePosition);
        }


        public void OnUpdate(float dt)
        {
            Update();
        }
    }
}
