/*
 * Limits UI raycast hits on an Image to pixels whose alpha is above 0.1, so clicks pass through
 * transparent parts of the sprite. Start caches the Image and checks that its texture can be read.
 * IsRaycastLocationValid then maps each screen point into the sprite's texture coordinates and
 * samples the alpha there.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaButtonClickMask : MonoBehaviour, ICanvasRaycastFilter
{
    protected Image _image;

    public void Start()
    {
        this._image = base.GetComponent<Image>();
        Texture2D texture = this._image.sprite.texture;
        bool textureUnreadable = false;
        if (texture != null)
        {
            try
            {
                // Reading pixels throws UnityException when the texture is not readable; the pixel
                // data is discarded and only the exception matters.
                texture.GetPixels32(0);
            }
            catch (UnityException exception)
            {
                Debug.LogError(exception.Message);
                textureUnreadable = true;
            }
        }
        else
        {
            textureUnreadable = true;
        }
        if (textureUnreadable)
        {
            Debug.LogError("This script need an Image with a readbale Texture2D to work.");
        }
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        Vector2 local;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this._image.rectTransform, sp, eventCamera, out local);
        Vector2 pivot = this._image.rectTransform.pivot;
        // Turns the local point into a 0..1 position in the rect by adding the pivot; e.g. pivot
        // 0.5, local x -50, width 200 gives 0.25.
        Vector2 rectPosition = new Vector2(pivot.x + (local.x / this._image.rectTransform.rect.width), pivot.y + (local.y / this._image.rectTransform.rect.height));
        // Maps into the sprite's sub-rectangle, then divides by the full texture size to get UVs
        // for bilinear sampling.
        Vector2 textureCoord = new Vector2(this._image.sprite.rect.x + (rectPosition.x * this._image.sprite.rect.width), this._image.sprite.rect.y + (rectPosition.y * this._image.sprite.rect.height));
        textureCoord.x /= this._image.sprite.texture.width;
        textureCoord.y /= this._image.sprite.texture.height;
        return (this._image.sprite.texture.GetPixelBilinear(textureCoord.x, textureCoord.y).a > 0.1f);
    }
}
