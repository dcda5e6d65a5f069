/*
 * Publishes shader globals: the color palette texture once on load, and on every update the
 * unscaled time, which keeps advancing when Time.timeScale is 0.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs {
	
	public class GameColorModule : Module<GameColorModule>, IUpdatable {
		private static readonly int ColorPlattePropertyId = Shader.PropertyToID("ColorPlatte");

		private static readonly int UnScaleTimePropertyId = Shader.PropertyToID("UnScaleTime");

		protected override void OnLoad() {
			base.OnLoad();
			Shader.SetGlobalTexture(ColorPlattePropertyId, ColorPlatteUtil.GlobalTable.colorPlatte);
		}

		public void OnUpdate(float dt) {
			Shader.SetGlobalFloat(UnScaleTimePropertyId, Time.unscaledTime);
		}
	}
}
