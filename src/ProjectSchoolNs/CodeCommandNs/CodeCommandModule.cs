/*
 * Routes a typed code through three stages in turn. First, character submodules get the raw code
 * to unlock special content. Next, every registered processor sees one shared context and may stop
 * the run. Last, a command registered under exactly that code is invoked. Exceptions in each stage
 * are logged, so a failing handler does not block the later stages.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CodeCommandNs
{
    [ModuleScene(-1)]
    public class CodeCommandModule : Module<CodeCommandModule>
    {
        /// <summary>
        /// Keyed by each command's Code with the default ordinal, case-sensitive string comparison,
        /// so a code must match exactly to run a command.
        /// </summary>
        private readonly Dictionary<string, ICodeCommand> codeCommandDict = new Dictionary<string, ICodeCommand>();
        private readonly HashSet<ICodeCommandProcesser> codeCommandProcessers = new HashSet<ICodeCommandProcesser>();

        public bool RegisterCommand(ICodeCommand codeCommand)
        {
            if (codeCommand == null || string.IsNullOrEmpty(codeCommand.Code))
            {
                return false;
            }

            // Indexer assignment replaces any command already registered under the same code
            // instead of failing.
            codeCommandDict[codeCommand.Code] = codeCommand;
            return true;
        }

        public bool UnregisterCommand(ICodeCommand codeCommand)
        {
            if (codeCommand == null || string.IsNullOrEmpty(codeCommand.Code))
            {
                return false;
            }

            // Removal goes by code, not by instance, so this drops whichever command now owns that
            // code, even one registered by another instance.
            return codeCommandDict.Remove(codeCommand.Code);
        }

        public bool RegisterCommandProcesser(ICodeCommandProcesser codeCommandProcesser)
        {
            if (codeCommandProcesser == null)
            {
                return false;
            }

            // The HashSet rejects a processor already present and returns false. Its enumeration
            // order is unspecified, so processors cannot rely on running before one another.
            return codeCommandProcessers.Add(codeCommandProcesser);
        }

        public bool UnregisterCommandProcesser(ICodeCommandProcesser codeCommandProcesser)
        {
            if (codeCommandProcesser == null)
            {
                return false;
            }

            return codeCommandProcessers.Remove(codeCommandProcesser);
        }

        public void InvokeCommand(string code)
        {
            // Empty and whitespace-only input is dropped before any stage runs.
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }

            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            if (Module<CharacterModule>.Instance != null)
            {
                // All five submodule calls share one try, so an exception in one skips the
                // remaining ones here but still lets processors and commands run.
                try
                {
                    //启用天才/特殊代码
                    Module<CharacterModule>.Instance.platformUserSubmodule.EnablePlatform(code);
                    Module<CharacterModule>.Instance.teacherRecruitSubModule.StartGreatPersonMission(code);
                    Module<CharacterModule>.Instance.otherStaffRecruitSubModule.StartGreatPersonMission(code);
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.AddSpecialStudent(code);
                    Module<CharacterModule>.Instance.CatSubModule.AddSpecialCat(code);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            CodeCommandContext context = new CodeCommandContext(code);
            foreach (var processer in codeCommandProcessers)
            {
                try
                {
                    // BreakProcess is honoured only when Process returns true. Stopping here also
                    // skips the dictionary command below.
                    if (processer.Process(context))
                    {
                        if (context.BreakProcess)
                        {
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            if (codeCommandDict.TryGetValue(code, out var command))
            {
                try
                {
                    command.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    /// <summary>
    /// Carries the raw code and a flag that a processor sets to end the InvokeCommand run.
    /// </summary>
    public class CodeCommandContext
    {
        public string RawCode { get; }
        public bool BreakProcess { get; set; }

        public CodeCommandContext(string code)
        {
            RawCode = code;
        }
    }
}
