/*
 * Mirrors BlackFadeManager's fade on a CanvasGroup: the fade state decides whether raycasts are
 * blocked, and the fade value becomes the alpha. It also turns GameLoadingManager's loading flag
 * into fade requests, fading in when loading starts and fading out with argument 3 when loading
 * ends. Subscriptions are made in Awake and removed in OnDestroy.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	using FrameworkNs;

	public class BlackFadeUI : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup canvasGroup;

		private void Awake()
		{
			Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged += OnLoadingStateChanged;


			Singleton<BlackFadeManager>.Instance.OnFadeStateChanged += OnFadeStateChanged;
			Singleton<BlackFadeManager>.Instance.OnFadeValueChanged += OnFadeValueChanged;

			// Applies the manager's current state at creation, so an overlay created mid-fade
			// matches it at once.
			InitFadeState(Singleton<BlackFadeManager>.Instance.FadeState, Singleton<BlackFadeManager>.Instance.Value);
		}

		private void OnDestroy()
		{
			Singleton<BlackFadeManager>.Instance.OnFadeValueChanged -= OnFadeValueChanged;
			Singleton<BlackFadeManager>.Instance.OnFadeStateChanged -= OnFadeStateChanged;
			Singleton<GameLoadingManager>.Instance.OnLoadingStateChanged -= OnLoadingStateChanged;
		}

		private void InitFadeState(FadeState fadeState, float fadeValue)
		{
			// Fade states other than FadeIn and FadeOut leave the canvas untouched.
			switch (fadeState)
			{
				case FadeState.FadeIn:
					// Input under the overlay is blocked while fading in and released while fading
					// out.
					canvasGroup.blocksRaycasts = true;
					UpdateFadeValue(fadeValue);
					break;
				case FadeState.FadeOut:
					canvasGroup.blocksRaycasts = false;
					UpdateFadeValue(fadeValue);
					break;
			}
		}

		private void UpdateFadeValue(float fadeValue)
		{
			canvasGroup.alpha = fadeValue;
		}

		private void OnFadeValueChanged(object sender, BlackFadeEventArgs e)
		{
			UpdateFadeValue(e.FadeValue);
		}

		private void OnFadeStateChanged(object sender, BlackFadeEventArgs blackFadeEventArgs)
		{
			InitFadeState(blackFadeEventArgs.FadeState, blackFadeEventArgs.FadeValue);
		}

		private void OnLoadingStateChanged(object sender, GameLoadingEventArgs eventArgs)
		{
			if (eventArgs.IsLoading)
			{
				Singleton<BlackFadeManager>.Instance.FadeIn();
			}
			else
			{
				Singleton<BlackFadeManager>.Instance.FadeOut(3);
			}
		}
	}
}
