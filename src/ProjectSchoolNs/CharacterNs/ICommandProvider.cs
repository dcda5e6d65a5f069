/*
 * Supplies commands by adding them to a collection the caller provides, instead of returning a new
 * one.
 */
using System.Collections.Generic;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 命令提供者接口
    /// </summary>
    public interface ICommandProvider
    {
        void GetCommands(ICollection<Command> commands);
    }
}
