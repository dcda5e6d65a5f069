/*
 * Contracts for a code-keyed command with Invoke, and a processor that takes a context and returns
 * a bool.
 */
namespace ProjectSchoolNs.CodeCommandNs
{
    public interface ICodeCommand
    {
        string Code { get; }
        void Invoke();
    }
    public interface ICodeCommandProcesser
    {
        bool Process(CodeCommandContext context);
    }
}
