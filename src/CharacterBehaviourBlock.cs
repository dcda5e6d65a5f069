/*
 * Shows one behaviour instance of a character as a row of labels with a remove button.
 * BeforeChangeData and AfterChangeData move RefreshState from the old instance's OnStateChanged to
 * the new one's, so a state change repaints the row. Update also repaints the row every frame
 * while its instance is the entity's currentBehaviour.
 */
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;

public class CharacterBehaviourBlock : DataUIBase<CharacterBehaviourInstance>
    {
        public TextMeshProUGUI behaviourName;
        public TextMeshProUGUI behaviourPriority;
        public TextMeshProUGUI CurrentState;
        public TextMeshProUGUI CurrentNode;
        public TextMeshProUGUI CurrentNodeState;
        public Button selectGraph;
        [FormerlySerializedAs("openGraph")]
        public Button removeBehaviour;

        private void Awake()
        {

            // Clearing first leaves each button with only this block's handler, whatever listeners
            // the prefab already carried.
            selectGraph.onClick.RemoveAllListeners();
            selectGraph.onClick.AddListener(SelectGraph);
            removeBehaviour.onClick.RemoveAllListeners();
            removeBehaviour.onClick.AddListener(Remove);
        }



        protected override void BeforeChangeData(CharacterBehaviourInstance oldData)
        {
            base.BeforeChangeData(oldData);
            if (ObjectUtility.IsNull(oldData))
            {
                return;
            }
            // Detaching from the outgoing instance stops it from repainting this row once the row
            // shows other data.
            oldData.OnStateChanged -= RefreshState;
        }

        protected override void AfterChangeData(CharacterBehaviourInstance newData)
        {
            base.AfterChangeData(newData);
            if (ObjectUtility.IsNull(newData))
            {
                return;
            }
            newData.OnStateChanged += RefreshState;
        }

        protected override void RefreshUI(CharacterBehaviourInstance data)
        {
            if (ObjectUtility.IsNull(data))
            {
                return;
            }

            behaviourName.text = data.Graph.name;
            behaviourPriority.text = data.Priority.ToString();
            CurrentState.text = data.State.ToString();

            // When no node is running, both node labels are blanked so text from an earlier node
            // does not stay on screen.
            if (data.CurrentNodeBehaviour != null)
            {
                CurrentNode.text = data.CurrentNodeBehaviour.ToString();
                CurrentNodeState.text = data.CurrentNodeBehaviour.State.ToString();
            }
            else
            {
                CurrentNode.text = "";
                CurrentNodeState.text = "";
            }
        }

        private void Remove()
        {
            // Asks the owning entity to remove this instance; the row itself is not cleared here.
            GenericData.CharacterEntity.RemoveBehaviour(GenericData);
        }

        private void SelectGraph()
        {

        }


        private void RefreshState(BehaviourState obj)
        {
            // The new state passed in is ignored; the whole row is redrawn from the instance.
            RefreshUI();
        }

        private void Update()
        {
            if (GenericData == null || GenericData.CharacterEntity == null)
            {
                return;
            }
            // Only the running behaviour is repainted per frame; other rows change only through
            // OnStateChanged or new data.
            if (GenericData.CharacterEntity.currentBehaviour == GenericData)
            {
                RefreshUI();
            }
        }
    }
