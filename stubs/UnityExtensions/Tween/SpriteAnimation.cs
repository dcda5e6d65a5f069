// Stand-in for the UnityExtensions Tween add-on: UnityExtensions.Tween.SpriteAnimation (shows the frame of Sprites matching a tween player's normalized time on an Image or SpriteRenderer).
using UnityEngine;
using UnityEngine.UI;

namespace UnityExtensions.Tween
{
    public class SpriteAnimation : MonoBehaviour
    {
        public TweenPlayer player;
        [SerializeField] Sprite[] sprites;

        public Sprite[] Sprites
        {
            get => sprites;
            set
            {
                sprites = value;
                Show(player ? player.normalizedTime : 0f);
            }
        }

        void LateUpdate()
        {
            if (!player) player = GetComponent<TweenPlayer>();
            if (player) Show(player.normalizedTime);
        }

        void Show(float normalizedTime)
        {
            if (sprites == null || sprites.Length == 0) return;
            var sprite = sprites[Mathf.Clamp((int)(normalizedTime * sprites.Length), 0, sprites.Length - 1)];
            if (!image && !spriteRenderer && !TryGetComponent(out image)) TryGetComponent(out spriteRenderer);
            if (image) image.sprite = sprite;
            else if (spriteRenderer) spriteRenderer.sprite = sprite;
        }

        Image image;
        SpriteRenderer spriteRenderer;
    }
}
