/*
 * Pools behaviour instances that all run on one prepared template: the constructor works on
 * template.Copy(), processes its subgraphs once and prewarms the pool. Taking an instance resets
 * it, and recycling detaches its character entity.
 */
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.Subgraph;
using CharacterBehaviour;

namespace ProjectSchoolNs.CharacterNs
{
    public class BehaviourPoolV3 : ObjectPool<CharacterBehaviourInstance>
    {
        public CharacterBehaviourGroupV2 Template;

        public BehaviourPoolV3(CharacterBehaviourGroupV2 template, int count) : base()
        {
            // Every instance built by CreateBehaviour shares this one prepared Template, so
            // subgraph processing happens once per pool rather than once per instance.
            this.Template = template.Copy() as CharacterBehaviourGroupV2;
            this.Template.ProcessSubgraphs();
            
            createMethod = CreateBehaviour;
            takeMethod = TakeBehaviour;
            recycleMethod = RecyleBehaviour;
            destoryMethod = DestroyBehaviour;
            // Prewarm: each instance is created and immediately recycled, so it passes through
            // RecyleBehaviour like any returned one.
            for (int i = 0; i < count; i++)
            {
                var characterBehaviourInstance = CreateBehaviour();
                Recycle(characterBehaviourInstance);
            }
        }

        private void TakeBehaviour(CharacterBehaviourInstance obj)
        {
            obj.Reset();
        }

        private CharacterBehaviourInstance CreateBehaviour()
        {
            var characterBehaviourInstance = new CharacterBehaviourInstance(Template);
            characterBehaviourInstance.Init();
            return characterBehaviourInstance;
        }

        private void RecyleBehaviour(CharacterBehaviourInstance characterBehaviourInstance)
        {
            characterBehaviourInstance.SetCharacterEntity(null);
        }

        private void DestroyBehaviour(CharacterBehaviourInstance characterBehaviourInstance)
        {
        }
    }
}
