/*
 * Rewrites every bracketed token in a string, such as "[icon:gold,3]", by handing it to a handler
 * chosen by the token's flag and splicing in the text the handler leaves behind. Derived classes
 * fill the handler table by calling InitParserMap, which instantiates their nested IFixedParser
 * types keyed by Flag, and they may add ICustomParser objects at runtime. Process tries fixed
 * parsers first, then asks custom parsers in registration order. One TContext value is threaded
 * through every token so that handlers can accumulate state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Holds one token's parameter part: the text after ':' up to the first ',' is ParmName and the
    /// rest is Value; IsValid is false when the token had no non-empty parameter.
    /// </summary>
    public struct ParseParmElement
    {
        public string ParmName;
        public string Value;

        public bool IsValid => !string.IsNullOrEmpty(ParmName);
    }

    public class GenericParseUtility<TContext>
    {
        /// <summary>
        /// Matches a bracket pair with at least one non-bracket character between, so "[]" stays
        /// untouched and in "[a[b]c]" only the innermost "[b]" is a token.
        /// </summary>
        public static readonly Regex MatchRegex = new Regex("\\[([^\\[\\]]+)\\]");



        public interface ICustomParser
        {
            /// <summary>
            /// Return true to claim the token; repeatString arrives holding the token text, and
            /// whatever is left in it becomes the replacement.
            /// </summary>
            bool TryRepeat(string flag, ParseParmElement parseParmElement, ref TContext context, ref string repeatString);
        }

        protected interface IFixedParser
        {
            string Flag { get; }
            void Repeat(ParseParmElement parseParmElement, ref TContext context, ref string repeatString);
        }

        protected Dictionary<string, IFixedParser> fixedParsers = new Dictionary<string, IFixedParser>();
        protected List<ICustomParser> customParsers = new List<ICustomParser>();

        /// <summary>
        /// Ignores null and parsers already in the list, so each parser is asked at most once per
        /// token.
        /// </summary>
        protected void RegisterParser(ICustomParser customParser)
        {
            if (customParser == null)
                return;
            if (customParsers.Contains(customParser))
                return;
            customParsers.Add(customParser);
        }
        protected void UnregisterParser(ICustomParser customParser)
        {
            customParsers.Remove(customParser);
        }
        protected void ClearParser()
        {
            customParsers.Clear();
        }
        
        /// <summary>
        /// Must run before Process for fixed parsers to be found; it scans the nested types of the
        /// runtime type, so a derived class's parsers are picked up.
        /// </summary>
        protected void InitParserMap()
        {
            // 确保注册了解析类
            Type[] types = GetType().GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
            foreach(var type in types)
            {
                // 必须非抽象、且继承IFixedParser
                if (type.IsAbstract) continue;
                if (!(typeof(IFixedParser)).IsAssignableFrom(type))
                    continue;

                try
                {
                    IFixedParser parser = null;
                    try
                    {
                        object obj;
                        ConstructorInfo constructorInfo = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                        // Any parameterless constructor is used, even a non-public one; otherwise
                        // the object is created without running a constructor, so its field
                        // initializers do not run.
                        if (constructorInfo != null)
                        {
                            obj = constructorInfo.Invoke(null);
                        }
                        else
                        {
                            obj = FormatterServices.GetUninitializedObject(type);
                        }
                        parser = obj as IFixedParser;
                    } catch(Exception ex) { continue; }
                    
                    if (parser == null) 
                        continue;
                    if (string.IsNullOrEmpty(parser.Flag))
                        continue;
                    // A later type with the same Flag replaces an earlier one.
                    fixedParsers[parser.Flag] = parser;
                }
                catch(Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                }
            }
        }

        protected void Process(string processData, out string processedData, ref TContext context)
        {
            // Lambdas cannot capture a ref parameter, so the context is copied here and written
            // back after all replacements are done.
            TContext tmpContext = context;
            processedData = MatchRegex.Replace(processData, match =>
            {
                string theString = match.Groups[1].Value;
                string flag = theString;
                var parmSplitIndex = theString.IndexOf(':');
                ParseParmElement parmElement = default;
                // Splits only when ':' is past index 0: "icon:gold,3" gives flag "icon", ParmName
                // "gold" and Value "3"; "icon:gold" leaves Value null; ":x" keeps the whole text
                // as the flag.
                if (parmSplitIndex > 0)
                {
                    flag = theString[..parmSplitIndex];
                    parmElement.ParmName = theString[(parmSplitIndex + 1)..];
                    parmSplitIndex = parmElement.ParmName.IndexOf(',');
                    if(parmSplitIndex > 0)
                    {
                        var parmName = parmElement.ParmName;
                        parmElement.ParmName = parmName[..parmSplitIndex];
                        parmElement.Value = parmName[(parmSplitIndex + 1)..];
                    }
                }


                if(fixedParsers.TryGetValue(flag, out var fixedParser))
                {
                    fixedParser.Repeat(parmElement, ref tmpContext, ref theString);
                    return theString;
                }

                if (customParsers.Count > 0)
                {
                    foreach(var customParser in customParsers)
                    {
                        // theString is passed by ref to each custom parser in turn, so changes
                        // made by one that returns false carry over to the next.
                        if (customParser.TryRepeat(flag, parmElement, ref tmpContext, ref theString))
                        {
                            return theString;
                        }
                    }
                }
                
                // When no parser claimed or changed the token, its inner text is returned, so
                // "[abc]" becomes "abc".
                return theString;
            });
            context = tmpContext;
        }
    }
}
