/*
 * Puts the string into a Text field, then runs base handling.
 */
using UnityEngine.UI;

public class DescribeWidget : UIInfoWidget<string>
{
    public Text info;

    public override void SetData(string data)
    {
        info.text = data;
        base.SetData(data);
    }
}
