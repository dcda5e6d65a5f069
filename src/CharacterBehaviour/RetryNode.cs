/*
 * Each run waits Interval and then counts one attempt. While the attempt count stays below
 * maxretryCount it leaves through outRetry, and once the count reaches it, through outFiled. The
 * count persists across runs and is cleared only by Reset from IResettableNodeBehaviour.
 */
using BehaviourNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.TimeNs;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class RetryNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Output(ShowBackingValue.Never,
            connectionType = ConnectionType.Override)]
        public Empty outRetry;
        [Output(ShowBackingValue.Never,
            connectionType = ConnectionType.Override)]
        public Empty outFiled;

        public int maxretryCount;
        public float Interval;
        
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new RetryNodeBehaviour();
        }

        public class RetryNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<RetryNode>, IResettableNodeBehaviour
        {
            private bool isRetry;
            private int retryCount;

            /// <summary>
            /// Clears both the outcome and the attempt count so a new series of retries starts from
            /// zero.
            /// </summary>
            public void Reset()
            {
                isRetry = false;
                retryCount = 0;
            }

            protected override string OnGetState()
            {
                return "正在重新试试解决问题";
            }

            protected override void OnStart()
            {
                // Only the wait timer restarts per run; retryCount carries over.
                time = 0;
            }

            private float time;
            protected override void OnUpdate()
            {
                base.OnUpdate();
                time += DeltaTime;
                // An Interval of 0 or less ends on the first update.
                if (time >= Node.Interval)
                {
                    // With maxretryCount 3, runs one and two reach counts 1 and 2 and retry, and
                    // run three reaches 3 and fails. A maxretryCount of 0 or 1 fails on the first
                    // run.
                    retryCount++;
                    if (retryCount < Node.maxretryCount)
                    {
                        isRetry = true;
                        End();
                    }
                    else
                    {
                        isRetry = false;
                        End();
                    }
                }
                
            }

            protected override void OnEnd()
            {
                // The flag set in OnUpdate picks the exit port.
                OutPutNodeName = isRetry ? nameof(outRetry) : nameof(outFiled);
            }
        }
    }

}
