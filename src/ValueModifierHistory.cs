/*
 * One display line of a ValueModifier's breakdown: its kind, label, icon key and value.
 * valueString formats the value by kind. Add and Subtract values get a sign and are rounded to
 * whole numbers, and Percent values are multiplied by 100, so 0.25 shows as "+25%". Base, surplus
 * and final values are shown as they are, and Line shows a separator.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;


// 在图标中显示数值修改器的结构体
public struct ValueModifierHistory
{
    public ModifyType type;
    public string DisplayName;
    public string icon;

    public string iconKey
    {
        // Adds a fixed prefix to the stored icon name to build the lookup key.
        get { return "Icon_" + icon; }
    }

    public float value;

    public string valueString
    {
        get
        {
            switch (type)
            {
                case ModifyType.Base:
                    return $"{value}";
                case ModifyType.Add:
                    if (value >= 0)
                    {
                        return $"+{value:F0}";
                    }
                    else if (value == 0)
                    {
                        return $"{value:F0}";
                    }
                    else
                    {
                        return $"-{-value:F0}"; // 1.0中的做法 负负得正变正负负得负显示-2
                    }

                case ModifyType.Subtract:
                    if (value >= 0)
                    {
                        return $"+{value:F0}";
                    }
                    else if (value == 0)
                    {
                        return $"{value:F0}";
                    }
                    else
                    {
                        return $"-{-value:F0}"; // 1.0中的做法 负负得正变正负负得负显示-2
                    }
                case ModifyType.Percent:
                    if (value >= 0)
                    {
                        return $"+{value * 100:F0}%";
                    }
                    else if (value == 0)
                    {
                        return $"{value:F0}%";
                    }
                    else
                    {
                        return $"-{-value * 100:F0}%"; // 1.0中的做法 负负得负显示-200%
                    }
                
                case ModifyType.Line:
                    return "-----";
                
                case ModifyType.abilitySurplus:
                    return $"{value}";
                
                case ModifyType.finalValue:
                    return $"{value}";
            }

            return "";
        }
    }

    public ValueModifierHistory(ModifyType type, string source, float value, string icon)
    {
        this.type = type;
        DisplayName = source;
        this.value = value;
        this.icon = icon;
    }
}
