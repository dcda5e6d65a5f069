/*
 * Command provider that can also execute a given command for a given character entity.
 */
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 角色命令执行器接口
    /// </summary>
    public interface ICharacterCommandExecutor : ICommandProvider
    {
        void Executor(CharacterEntity executor, Command command);
    }
}
