/*
 * Adds to one staff ability of the character's teacher job, either once or as a rate over time.
 * With Once set, the amount is computed and applied, and the node ends inside OnStart. Otherwise
 * each OnUpdate adds the amount scaled by frame time until DurationTime has passed, or without end
 * when dontStop is set. Both paths leave through outNode.
 */
using System;
using UnityEngine;
using XNode;

namespace CharacterBehaviour { 

[Serializable]
public class ModifyTeacherPropertyNode : ProjectSchoolNs.CharacterNs.BehaviourNs.AbstractCharacterBehaviourNode
{
    public Empty inNode;

    [ XNode.Node.Output(connectionType = ConnectionType.Override)]
    public Empty outNode;
    public float DTValue;
    public ProjectSchoolNs.CharacterNs.StaffAbilityType AbilityType;
    [Tooltip("用于循环. 每次加的值等于DTValue*deltaTime")]
    public bool useDeltaTime = false;
    public float DurationTime;
    public bool dontStop = false;
    public bool Once=true;

    protected override ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
    {
        return new ModifyTeacherPropertyNodeBehaviour();
    }

    public class ModifyTeacherPropertyNodeBehaviour : ProjectSchoolNs.CharacterNs.BehaviourNs.GenericCharacterBehaviourFlowNodeBehaviour<ModifyTeacherPropertyNode>
    {
        /// <summary>
        /// Seconds of frame time summed by the non-Once path, reset on each start so that
        /// DurationTime counts from that start.
        /// </summary>
        float time;
        // -1 marks "no earlier day time recorded", so the first useDeltaTime pass only stores
        // the time; it is kept across starts so later runs can use it.
        float lastTime = -1;
        protected override void OnStart()
        {
            time = 0;
            // Running one update at once means a Once node, or a character without a teacher job,
            // ends during start without waiting a frame.
            OnUpdate();
        }
        protected override void OnUpdate()
        {
            var myTeacher = CharacterEntity.Job as ProjectSchoolNs.CharacterNs.Teacher;
            if (myTeacher == null)
            {
                End();
                return;
            }
            //方案1：直接修改
           if(Node.Once){
                float CultivatingAbility=myTeacher.CultivatingAbility.Value;
                float a=Node.DTValue;
                float b=0f;
                float lastValue=myTeacher.GetAbilityValueFromType(Node.AbilityType);
                // The base amount for both paths is floored at 0.001, so it never reaches zero or
                // below. Example: CultivatingAbility 2, DTValue 0.5 and current ability 20 give
                // 2*0.5 + 0.0001*10 = 1.001. With DTValue 0 and ability 40 the sum is -0.001, so
                // 0.001 is used.
                float value=Mathf.Max(CultivatingAbility*(a+b)+0.0001f*(30-lastValue),0.001f);

                if(Node.useDeltaTime){
                    int currentDayTime  = FrameworkNs.Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.DayTime;
                    if(lastTime>=0){
                        var deltaTime =currentDayTime-lastTime;
                        // The amount is scaled by the day time passed since lastTime was recorded,
                        // e.g. 1.001 over 3 units adds 3.003.
                        value*= deltaTime;
                        lastTime =currentDayTime;  
                    }else{
                        lastTime =currentDayTime;   
                        
                        //初次执行，不参与计算
                        End();
                        return; 
                    }
                }
            
                myTeacher.ModifyStaffAbility(value, Node.AbilityType);
                End();
            }else{
                float CultivatingAbility=myTeacher.CultivatingAbility.Value;
                float a=Node.DTValue;
                float b=0f;
                float lastValue=myTeacher.GetAbilityValueFromType(Node.AbilityType);
                float value=Mathf.Max(CultivatingAbility*(a+b)+0.0001f*(30-lastValue),0.001f);
                value=DeltaTime*value;
                myTeacher.ModifyStaffAbility(value, Node.AbilityType);
                time += DeltaTime;
               // Example: DurationTime 2 with 0.5 s frames ends on the fourth update, and
               // DurationTime 0 ends after the first.
               if (!Node.dontStop && time >= Node.DurationTime)
                {
                    End();
                }
            }
        }

        protected override void OnEnd()
        {
            OutPutNodeName = "outNode";
        }
    }
}
}
