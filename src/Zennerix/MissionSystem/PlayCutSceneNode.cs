/*
 * Two mission nodes that play a cut scene and follow the OnPlayFinish link when it ends or is
 * skipped. PlayCutScene either takes a cut-scene object stored in the current mission's properties
 * or instantiates a prefab, then subscribes to its end event. PlayCutSceneV2 instantiates a
 * CutSceneV2 at a position and rotation taken from connected inputs or from the prefab's own
 * transform. It starts the cut scene and copies connected memory inputs into the cut scene's
 * runtime mission properties. Both destroy the instance they hold in currentGO when the cut scene
 * finishes.
 */
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(400)]
    public class PlayCutScene : MissionActionNode
    {
        public MissionActionLink OnPlayFinish;

        /// <summary>
        /// When true, the cut scene is read from the mission property named by key instead of being
        /// instantiated from CutSceneObject.
        /// </summary>
        public bool useMemory;
        public string key;
        public GameObject CutSceneObject;
        private GameObject currentGO;

        public void OnInspector()
        {
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CutSceneConfig cutSceneConfig;
            if (useMemory)
            {
                cutSceneConfig = (this.CurrentMission.porperty.GetPorpertyValue(key) as GameObject).GetComponent<CutSceneConfig>();
            }
            else
            {
                currentGO = Instantiate(CutSceneObject);
                cutSceneConfig = currentGO.GetComponent<CutSceneConfig>();
            }
            cutSceneConfig.PlayCutScene();
            cutSceneConfig.OnEndOrSkipCutScene += PlayFinish;
        }

        public void PlayFinish()
        {
            Destroy(currentGO);

            this.TryActionConnectNode(nameof(OnPlayFinish));
        }
    }

    [Node.NodeWidth(400)]
    public class PlayCutSceneV2 : MissionActionNode
    {
        public MissionActionLink OnPlayFinish;

        public CutSceneV2 CutSceneObject;
        private GameObject currentGO;

        public Vector3 PutPosition;
        public Quaternion PutRotation;

        public string[] memory;

        /// <summary>
        /// Guards PlayFinish against running twice; reset at the start of each activation.
        /// </summary>
        private bool isFinish = false;

        public void OnInspector()
        {
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            isFinish = false;
            // A connected input overrides the field and is written back into it, so the transform
            // reads below use the input object.
            this.CutSceneObject = GetInputValue<CutSceneV2>("CutSceneObject", this.CutSceneObject);
            if (this.GetInputPort(nameof(PutPosition)).IsConnected)
            {
                this.PutPosition = GetInputValue<Vector3>(nameof(PutPosition), this.CutSceneObject.transform.position);
            }
            else
            {
                this.PutPosition = this.CutSceneObject.transform.position;
            }

            if (this.GetInputPort(nameof(PutRotation)).IsConnected)
            {
                this.PutRotation = GetInputValue<Quaternion>(nameof(PutRotation), this.CutSceneObject.transform.rotation);
            }
            else
            {
                this.PutRotation = this.CutSceneObject.transform.rotation;
            }

            currentGO = Instantiate(this.CutSceneObject.gameObject, PutPosition, PutRotation);
            var cutSceneConfig = currentGO.GetComponent<CutSceneV2>();
            // Awake is called by hand right after Instantiate, before Play.
            cutSceneConfig.Awake();
            cutSceneConfig.Play();
            cutSceneConfig.OnEndOrSkipCutScene += this.PlayFinish;

            //获取memory用于控制文本
            if (cutSceneConfig.RuntimeMission && this.memory != null)
            {
                for (int i = 0; i < memory.Length; i++)
                {
                    // Reads the input port named "memory i" and stores its value under the
                    // property name memory[i]; null values are skipped, so existing properties
                    // keep their values.
                    var inputValue = GetInputValue<object>($"memory {i}");
                    if (inputValue != null) //当作行为执行
                    {
                        cutSceneConfig.RuntimeMission.porperty.SetPorperty(this.memory[i], inputValue);
                    }
                }
            }

        }

        /// <summary>
        /// Runs at most once per activation, because isFinish is reset only in OnAction.
        /// </summary>
        public void PlayFinish()
        {
            // 防止有两个事件导致重复执行
            if (isFinish)
            {
                return;
            }

            isFinish = true;

            Destroy(currentGO);

            this.TryActionConnectNode(nameof(OnPlayFinish));
        }
    }
}
