namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// Values are explicit, so the animator can map states by number; keep existing numbers when
    /// adding members.
    /// </summary>
    public enum CharacterAnimationState
    {
        Normal = 0,// 正常
        Sick = 1,//患病
        Hunger = 2,//饥饿
        toilet = 3,//生理需求
        Thirsty = 4,//口渴
        energy = 5,//工作需求
        disabled1 = 6,//残障状态1
        disabled2 = 7,//残障状态2
        fear = 8,//害怕
        umbrella = 9,//撑伞
        DancingRain = 10,//雨中跳舞
        anger = 11,//沉默过久-生气
        boring = 12,//无聊
        Happy = 13,//喜悦
        fatigue = 14,//疲惫
        anxiety = 15,//焦虑
        sad = 16,//悲伤
        blind = 17,//瞎了/我不管了
        carefully = 18,//小心翼翼
        flurried = 19,//慌张
        cycling = 20,//骑单车
        UmbrellaOut = 21,//收伞
        Flying = 22,//飞行
        Flying1 = 23,//飞行加速匀速减速状态
        Flying2 = 24,//飞行其他
    }
}
