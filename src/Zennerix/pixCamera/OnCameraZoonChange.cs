/*
 * Callback signature that receives a camera zoom value as an integer.
 */
namespace Zennerix.pixCamera
{
    public delegate void OnCameraZoonChange(int zoon);
}
