/*
 * Gives a texture holding only a sprite's pixels. When the sprite rect is narrower than its
 * texture, the region is copied into a new texture; otherwise the sprite's own texture is
 * returned.
 */
using UnityEngine;
using UnityEngine.UI;

public static class GraphicTools {
    public static Texture2D textureFromSprite(Sprite sprite){
        if(sprite.rect.width != sprite.texture.width){
             Texture2D newText = new Texture2D((int)sprite.rect.width,(int)sprite.rect.height);
            Color[] newColors = sprite.texture.GetPixels((int)sprite.textureRect.x, 
                                                         (int)sprite.textureRect.y, 
                                                         (int)sprite.textureRect.width, 
                                                         (int)sprite.textureRect.height );
            newText.SetPixels(newColors);
            newText.Apply();
            return newText;
        } else
            return sprite.texture;
    }
}
