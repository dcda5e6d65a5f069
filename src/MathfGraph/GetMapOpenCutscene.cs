/*
 * Outputs the map config's cutscene for the selected type, opening or ending, from GameModeModule,
 * whatever port is read.
 */
using FrameworkNs;
using ProjectSchoolNs;
using XNode;

namespace MathfGraph
{
    public class GetMapOpenCutscene : Node
    {
        public CutSceneV2 output;
        public CutsceneType type;
        public enum CutsceneType
        {
            openCutscene,
            endCutscene
        }
        protected override object OnGetValue(NodePort port)
        {
            return Module<GameModeModule>.Instance.MapConfig.GetCutScene(type);
        }
    }

}
