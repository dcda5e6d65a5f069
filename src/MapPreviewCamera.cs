/*
 * Renders a preview camera into its own render texture and copies frames into a readable texture
 * that can be saved as a PNG. Start creates the render texture at `size` and binds it to the
 * camera. CameraSync makes the preview match the main camera. Render or RenderByFormort then read
 * the result into screenShot, and SavePhoto writes screenShot to disk, so a frame must be rendered
 * before saving. OnDestroy frees both textures.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using UnityEngine;
using System.IO;

public class MapPreviewCamera : MonoBehaviour
{
    public Camera camera;
    public RenderTexture rt;
    public Vector2Int size;
    public Texture2D screenShot;

    public string path;
    public string SaveName;

    // Start is called before the first frame update
    public void Start()
    {
        InltTexture(RenderTextureFormat.ARGB32);
    }
    /// <summary>
    /// 生成贴图传递给摄像机
    /// </summary>
    public void InltTexture(RenderTextureFormat format)
    {
        rt = new RenderTexture(size.x, size.y, 1, format);
        if (camera)
        {
            camera.targetTexture = rt;
        }
    }

    //视角调整
    public void CameraSync()
    {
        camera.transform.CopyTransform(FrameworkNs.Module<CameraModule>.Instance.MainControl.Camera.transform);
        camera.CopyFrom(FrameworkNs.Module<CameraModule>.Instance.MainControl.Camera);
        // Camera.CopyFrom also copies the main camera's targetTexture, so rt must be bound again
        // afterwards or the preview would draw into the main camera's target.
        camera.targetTexture = rt;


    }

    private void OnDestroy()
    {
        if (rt)
        {
            // allowDestroyingAssets is true, so the texture is freed even if it is an asset.
            DestroyImmediate(rt, true);
        }

        rt = null;

        if (screenShot)
        {
            DestroyImmediate(screenShot, true);
        }

        screenShot = null;
    }

    public void Render()
    {
        camera.Render();

        if (screenShot)
        {
            DestroyImmediate(screenShot, true);
        }

        screenShot = null;

        screenShot = new Texture2D(size.x, size.y, TextureFormat.RGB24, false);
        // ReadPixels reads from the active render texture, so rt is made active only for the read
        // and then cleared.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, size.x, size.y), 0, 0);
        RenderTexture.active = null;
        // Apply uploads the pixels just read, so users of screenShot's GPU copy see the new frame.
        screenShot.Apply();
    }

    public void RenderByFormort(TextureFormat format)
    {
        camera.Render();

        if (screenShot)
        {
            DestroyImmediate(screenShot, true);
        }

        screenShot = null;

        // Same as Render except that the caller picks the format of the readable copy.
        screenShot = new Texture2D(size.x, size.y, format, false);
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, size.x, size.y), 0, 0);
        RenderTexture.active = null;
        screenShot.Apply();
    }


    //存到本地
    void SavePhoto()
    {
        //把图片信息编码为PNG
        var dataPhoto = screenShot.EncodeToPNG();

        //存储截图
        Directory.CreateDirectory(path);
        // The directory is created with the raw path, relative to the working directory, but the
        // file is written under Application.dataPath with "Assets/" removed. For example
        // "Assets/Maps" creates "Assets/Maps" and writes dataPath + "/Maps/" + SaveName + ".png".
        path = path.Replace("Assets/", "");
        File.WriteAllBytes(Application.dataPath + "/" + path + "/" + SaveName + ".png", dataPhoto);
    }


}
