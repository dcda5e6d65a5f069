/*
 * Throws a ball from a character toward a target after a delay. Invoke schedules OnThrow on the
 * task runner. OnThrow creates the ball from the template the first time, places it at the
 * character, and aims it at a random point around the target. The ball is kept in a field and
 * reused by later throws.
 */
using ProjectSchoolNs.ClubNs.BasketballNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;
using UnityEngine;
using Zennerix.CharacterSystem;
using XNode;
using Zennerix.GameItemSystem;

namespace Zennerix.MissionSystem
{
    public class ThrowBallEffect : CharacterEventEffect
    {
        public Transform target;
        public Vector3 offset = Vector3.zero;
        public GameItem templete;
        public float delayTime;
        private CharacterEntity ce;
        public AnimationCurve curve;
        private BallItem ball;

        public override void Invoke(CharacterEntity character)
        {
            SingletonMonoBehaviour<TaskRunner>.Instance.RunDelayTask(delayTime, true, () => { OnThrow(character); });
        }

        private void OnThrow(CharacterEntity character)
        {
            if (ball == null) /*这里的规则是：如果节点为空才能创建，因为节点能保证只执行一次
            如果有创建逻辑在别的地方 我们要么先配置为空然后也在这里创建并赋值 要么就沿用外部创建的ball并赋值 两者都是可以的*/
            {
                GameItemInstance ballInstance = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(templete, character.Position, character.RotationY, true);
                // The first behaviour of the created item is treated as the ball; if it is a
                // different type, this cast throws.
                ball = (BallItem)ballInstance.behaviourList[0];
            }

            // startThrow is true only in third-person mode when the thrower is the president.
            bool startThrow = (FrameworkNs.Module<ThirdPersonMode>.Instance.isEnable && character==FrameworkNs.Module<PresidentModule>.Instance.President);

            ball.item.position = character.Position;
            ball.item.rotationY = character.RotationY;
            // Each axis is drawn between offset and its negative in the target's local space; for
            // example, offset (1,0,0) picks x within [-1,1] before the point is transformed to
            // world space.
            var pos = target.transform.localToWorldMatrix.MultiplyPoint(new Vector3(Random.Range(offset.x, -offset.x), Random.Range(offset.y, -offset.y), Random.Range(offset.z, -offset.z)));
            ball.SetTarget(pos, curve,false,startThrow);
        }

        
    }
}
