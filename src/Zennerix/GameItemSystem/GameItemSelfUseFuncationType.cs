/*
 * Flags for what an item does when it is used on oneself. none is 0, and bit 0 is unused because
 * food starts at 1 << 1, so values run 2, 4, 8 and so on up to Education at 2048; for example,
 * food | drink gives 6.
 */
using System;
using ProjectSchoolNs;

namespace Zennerix.GameItemSystem
{
    [Description("物品自用效果",DescriptionAttribute.stringComment.示例,"使用")]
    [Flags]
    public enum GameItemSelfUseFuncationType
    {
        
        [EnumLabel("无效果")]
        none = 0,
        
        [EnumLabel("吃")]
        food = 1 << 1,
        
        [EnumLabel("喝")]
        drink = 1 << 2,
        
        [EnumLabel("婚去恋")]
        contraband = 1 << 3,
        
        [EnumLabel("玩")]
        play = 1 << 4,
        
        [EnumLabel("雨伞")]
        umbrella = 1 << 5,
        
        [EnumLabel("背")]
        bag = 1 << 6,
        
        [EnumLabel("自行车")]
        bicycle = 1 << 7,
        
        [EnumLabel("甜点")]
        dessert = 1 << 8,    
        
        [EnumLabel("零食")]
        Snack = 1 << 9,

        [EnumLabel("饮料")]
        Beverage = 1 << 10,

        [EnumLabel("书籍")]
        Education = 1 << 11,
    }
}
