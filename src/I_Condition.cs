/// <summary>
/// 可检测的条件：返回是否满足和不满足的原因
/// </summary>
public interface I_Condition
{
    (bool, string) CheckCondition(object checkObject);
}
