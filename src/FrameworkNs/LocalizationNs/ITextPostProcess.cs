using System.Text;

namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// Rewrites every text the I18nManager gives out; processes run by ascending Priority.
    /// </summary>
    public interface ITextPostProcess
    {
        int Priority { get; }

        void Process(StringBuilder text);
    }
}
