/*
 * Shows one tip that tweens in, counts its duration down in unscaled time, then tweens back and
 * raises OnRemove once the backward tween arrives. The pool's OnTake resets the flag, the tween,
 * the text and the subscribers, so a reused slot keeps no earlier callback.
 */
using FrameworkNs.PoolNs;
using System;
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
	public class CenterTipsSlot : MonoBehaviour, IPoolObject
	{
		[SerializeField]
		private TextMeshProUGUI contentTxt;

		[SerializeField]
		private TweenPlayer tweenPlayer;

		public event Action<CenterTipsSlot> OnRemove;

		private float duration;

		private bool removeFlag;

		private string content;

		public string Content => content;

		private void Awake()
		{
			tweenPlayer.onBackArrived += Remove;
		}

		private void Remove()
		{
			OnRemove?.Invoke(this);
		}

		public void StartShow(string content, float duration, Action<CenterTipsSlot> onRemove)
		{
			this.content = content;
			contentTxt.text = content;
			this.duration = duration;
			if (onRemove != null)
			{
				OnRemove += onRemove;
			}
			this.gameObject.SetActive(true);
			tweenPlayer.SetForwardDirectionAndEnabled();
		}

		public void SetContent(string content)
		{
			this.content = content;
			contentTxt.text = content;
		}

		private void Update()
		{
			if (!removeFlag)
			{
				// Unscaled time keeps the countdown running while game time is paused or slowed;
				// with duration 2 the slot turns back after about two real seconds.
				duration -= Time.unscaledDeltaTime;
				if (duration <= 0f)
				{
					tweenPlayer.SetBackDirectionAndEnabled();
					removeFlag = true;
				}
			}
		}

		void IPoolObject.OnTake()
		{
			removeFlag = false;
			tweenPlayer.enabled = false;
			tweenPlayer.normalizedTime = 0f;
			content = null;
			OnRemove = null;
		}

		void IPoolObject.OnRecycle()
		{
			this.gameObject.SetActive(false);
		}
	}
}
