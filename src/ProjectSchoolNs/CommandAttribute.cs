/*
 * Attribute that tags a method with a command string, a description and parameter names; a method
 * may carry several of them, and overriding methods do not inherit them.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using System;

namespace ProjectSchoolNs
{
    [AttributeUsage(
        AttributeTargets.Method,
        Inherited = false,
        AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string command, string description, params string[] parameterNames)
        {
        }
    }
}
