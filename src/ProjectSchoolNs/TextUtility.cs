/*
 * Expands bracketed tags in display text by handing the string to a shared parser pipeline in
 * which each registered parser handles one tag flag. TextProcess is the entry point. It forwards
 * the text and an optional DynamicPorperty bag to the inherited Process, and each fixed parser's
 * Repeat returns the replacement for its tag. The replacement comes from the bag, from game
 * modules or from the i18n manager. Custom parsers are added or removed at runtime through
 * Register and Unregister on the single lazily created instance.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.WorldNs;

// @Skip locailize

namespace ProjectSchoolNs
{
    /// <summary>
    /// Singleton text processor. The generic argument makes DynamicPorperty the context object that
    /// flows into every parser call.
    /// </summary>
    public class TextUtility : GenericParseUtility<Zennerix.Common.DynamicPorperty>
    {

        private static TextUtility instance = null;

        public static TextUtility Instance
        {
            get
            {
                // Created on first access, so the parser map is built the first time any static
                // member touches Instance.
                return instance ?? (instance = new TextUtility());
            }
        }

        protected TextUtility()
        {
            // Fills the base class's parser map so that Process has parsers to dispatch to; it
            // runs in the only constructor, before any caller can reach Process.
            InitParserMap();
        }

        /// <summary>
        /// Goes through Instance, so registering a custom parser also creates the singleton and its
        /// built-in map if they do not exist yet.
        /// </summary>
        public static void Register(ICustomTextParser customParser)
        {
            Instance.RegisterParser(customParser);
        }
        
        public static void Unregister(ICustomTextParser customParser)
        {
            Instance.UnregisterParser(customParser);
        }
        
        public static void Clear()
        {
            Instance.ClearParser();
        }
        
        /// <summary>
        /// 处理字符串，用动态属性里面的数据进行替换
        /// </summary>
        public static string TextProcess(string data, Zennerix.Common.DynamicPorperty dynamicPorperty = null) 
        {
            // Null and empty input skip the parser and come back unchanged, so a null input
            // returns null.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            // The bag is passed by ref to Process, but only this method's parameter copy can be
            // reassigned; the caller's own reference is untouched.
            Instance.Process(data, out string processResult, ref dynamicPorperty);
            
            return processResult;
        }

        /// <summary>
        /// Logs three sample strings through TextProcess with a bag that maps 主角 to 小明;
        /// Debug.LogError makes the output show as errors in the Unity console.
        /// </summary>
        public static void TestMethod()
        {
            var origins = new List<string>();

            origins.Add("[Actor:Name,10101]今天出门");
            origins.Add("[Actor:主角]今天出门");
            origins.Add("[Actor:主角]说现在[Time]了,要出门了");

            var d = new Zennerix.Common.DynamicPorperty();
            d.SetPorperty("主角", "小明");
            foreach (var raw in origins)
                Debug.LogError(TextProcess(raw, d));
        }

        public interface ICustomTextParser : ICustomParser
        {
        }

        /// <summary>
        /// Adapts IFixedParser's ref-based Repeat to a simpler overload that returns the
        /// replacement string.
        /// </summary>
        protected interface ITextParser : IFixedParser
        {
            string Repeat(string rawText, ParseParmElement parseParmElement, 
                Zennerix.Common.DynamicPorperty dynamicPorperty);

            void IFixedParser.Repeat(ParseParmElement parseParmElement, ref Zennerix.Common.DynamicPorperty dynamicPorperty,
                ref string repeatString)
            {
                // The current repeatString goes in as rawText and is overwritten with the result;
                // dynamicPorperty is passed on by value, so a parser cannot swap the caller's bag.
                repeatString = Repeat(repeatString, parseParmElement, dynamicPorperty);
            }
        }

        protected class StringTextParser : ITextParser
        {
            /// <summary>
            /// The Flag string identifies which tag this parser answers to.
            /// </summary>
            public string Flag => "Str";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }
                if (dynamicPorperty == null)
                {
                    // Without a bag the tag renders as "#" plus the property name, e.g. "#主角", so
                    // an unresolved tag stays visible instead of blank.
                    return "#" + parseParmElement.ParmName;
                }
                var v = dynamicPorperty.GetPorpertyValue(parseParmElement.ParmName);
                // A missing property gives an empty string, not the placeholder.
                return v != null ? v.ToString() : "";
            }
        }

        protected class EffectNodeParser : ITextParser
        {
            public string Flag => "EffectNode";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }
                if (dynamicPorperty == null)
                {
                    return "#mission";
                }
                // Needs a MissionGrph stored under the fixed key "mission"; the element's ParmName
                // selects a node inside it, not the mission.
                var graph = dynamicPorperty.GetPorpertyValue("mission", default(Zennerix.MissionSystem.MissionGrph));
                if (!graph)
                {
                    return "no mission";
                }
                // Takes the first non-null node whose name equals ParmName; if that node does not
                // implement I_EffectNode, the cast yields null and the not-found message is
                // returned.
                var node = graph.nodes.FirstOrDefault(n => { return n != null && n.name == parseParmElement.ParmName; })
                    as Zennerix.MissionSystem.I_EffectNode;
                if (node == null)
                {
                    return "找不到节点 " + parseParmElement.ParmName;
                }
                return node.GetText();
            }
        }

        protected class ActorTextParser : ITextParser
        {
            public string Flag => "Actor";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                // ParmName "Name" with a numeric Value, e.g. "10101", resolves a character by ID
                // from CharacterModule; a non-numeric Value falls through to the bag lookup below
                // with "Name" as the key.
                if (parseParmElement.ParmName == "Name")
                {
                    if (long.TryParse(parseParmElement.Value, out long pid))
                    {
                        var ch = Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance;
                        if (ch == null)
                        {
                            // With no CharacterModule instance, the ID is echoed back, e.g.
                            // "#10101".
                            return "#" + parseParmElement.Value;
                        }

                        // Yields null when no entity has that ID.
                        return ch.GetCharacterEntity(pid)?.Name;
                    }
                }
                
                if (dynamicPorperty == null)
                {
                    return "#" + parseParmElement.ParmName;
                }
                
                
                var v = dynamicPorperty.GetPorpertyValue(parseParmElement.ParmName);
                // A CharacterEntity in the bag renders as its Name; any other value uses ToString.
                if (v is Zennerix.CharacterSystem.CharacterEntity cei) return cei.Name;
                return v != null ? v.ToString() : "";
            }
        }
        
        protected class I18nTextParser : ITextParser
        {
            public string Flag => "I18n";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                // ParmName is the i18n lookup path; the bag is not consulted.
                string path = parseParmElement.ParmName;

                if (Framework.I18nMgr == null)
                {
                    return "#" + path;
                }

                return Framework.I18nMgr.GetText(path, null);
            }
        }
        
        public class CharacterTextParser : ITextParser
        {
            public string Flag => "Chara";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }
                if (dynamicPorperty == null) return "#" + parseParmElement.ParmName;
                var v = dynamicPorperty.GetPorpertyValue(parseParmElement.ParmName);
                if (v != null)
                {
                    // CharacterEntity reads its name through CharacterInfo.CharacterName and
                    // Character through its own CharacterName; any other type gives an empty
                    // string.
                    if (v is Zennerix.CharacterSystem.CharacterEntity v_1) return v_1.CharacterInfo.CharacterName;
                    if (v is CharacterNs.Character v_2) return v_2.CharacterName;
                }
                return "";
            }
        }

        public class DynamicPorpertyTextParser : ITextParser
        {
            public string Flag => "DPText";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }
                // Unlike most parsers here, a missing bag yields an empty string instead of a "#"
                // placeholder.
                if (dynamicPorperty == null) return "";

                var v = dynamicPorperty.GetPorpertyValue(parseParmElement.ParmName);
                // A value implementing I_GetDataText receives the element's Value as its key, so
                // one bag entry can render several different fields.
                if (v is I_GetDataText v_1) return v_1.GetDataText(parseParmElement.Value);
                return v != null ? v.ToString() : "";
            }
        }

        public class DalogueTextParser : ITextParser
        {
            public string Flag => "Dalogue";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                if (dynamicPorperty == null)
                    return "";
                // The explicit cast throws InvalidCastException if the property holds an object
                // that is not a DialogueConfig.
                DialogueConfig dialogueConfig = (DialogueConfig) dynamicPorperty.GetPorpertyValue(parseParmElement.ParmName);
                // Value must be exactly two comma-separated integers, chapter then block: "2,5"
                // selects chapter 2, block 5. Any other part count returns an empty string, and a
                // non-numeric part makes int.Parse throw.
                var split = parseParmElement.Value.Split(",");
                if (split.Length == 2 && dialogueConfig != null)
                {
                    var chapterIndex = int.Parse(split[0]);
                    var blockIndex = int.Parse(split[1]);
                    return dialogueConfig.DialogueChapters[chapterIndex].DialogueBlocks[blockIndex].GetDialogue();
                }

                return "";
            }
        }
        
        public class FurnitureTextParser : ITextParser
        {
            public string Flag => "FuN";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                // A Value that fails to parse leaves r at 0, so the template lookup then runs for
                // ID 0.
                long.TryParse(parseParmElement.Value, out long r);
                var mapModule = Module<MapModule>.Instance;
                // The lookup goes through MapModule's furniture submodule; a null template leads
                // to an error log and an empty result.
                mapModule.MapFurnitureSubModule.TryGetFurnitureTemplate(r, out PlaceableBase furnitureT);
                if (furnitureT != null)
                {
                    return furnitureT.GetFurnitureName();
                }
                else
                {
                    Debug.LogError("文本中引用的家具无法找到，ID：" + parseParmElement.ParmName);
                    return "";
                }
            }
        }
        
        public class FurnitureTypeTextParser : ITextParser
        {
            public string Flag => "FuTN";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                // The selector receives the parsed ID (0 if parsing fails), and its
                // furnitureTypeBlock supplies the text when IsNotNull holds.
                FurnitureTypeSelectorV2 furnitureTypeSelector = default;
                int.TryParse(parseParmElement.Value, out int r);
                furnitureTypeSelector.FurnitureTypeID = r;
                if (furnitureTypeSelector.furnitureTypeBlock.IsNotNull())
                {
                    return furnitureTypeSelector.furnitureTypeBlock.GetText();
                }
                else
                {
                    return "";
                }
            }
        }

        public class FacilityTextParser : ITextParser
        {
            public string Flag => "FaN";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                // Same ID handling as the furniture parser, but the lookup runs against facility
                // templates.
                long.TryParse(parseParmElement.Value, out long r);
                var mapModule = Module<MapModule>.Instance;
                mapModule.FacilitySubModule.TryGetFacilityTemplate(r, out Facility facilityT);
                if (facilityT != null)
                {
                    return facilityT.GetFacilityName();
                }
                else
                {
                    Debug.LogError("文本中引用的家具无法找到，ID：" + parseParmElement.ParmName);
                    return "";
                }
            }
        }
        
        public class BuildingTextParser : ITextParser
        {
            public string Flag => "BuN";


            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                if (!parseParmElement.IsValid)
                {
                    return "";
                }

                int.TryParse(parseParmElement.Value, out int r);
                // Building styles are fetched through a static lookup by integer ID; a failed
                // parse looks up ID 0.
                var styleT = BuildingSubModule.GetBuildingStyleById(r);
                if (styleT != null)
                {
                    return styleT.GetStyleName();
                }
                else
                {
                    Debug.LogError("文本中引用的建筑样式无法找到，ID：" + parseParmElement.ParmName);
                    return "";
                }
            }
        }
        
        
        public class GlobalValueTextParser : ITextParser
        {
            public string Flag => "Global";

            public string Repeat(string rawText, ParseParmElement parseParmElement,
                Zennerix.Common.DynamicPorperty dynamicPorperty)
            {
                // Parsing ignores case, so "schoolname" matches. Enum.TryParse also accepts
                // numeric strings, so "1" maps to SchoolName. None, or any text that is not a
                // member, echoes ParmName back.
                if (Enum.TryParse(parseParmElement.ParmName, true, out GlobalValueType gt))
                    return gt switch
                    {
                        GlobalValueType.SchoolName => Module<SchoolNs.SchoolModule>.Instance.SchoolName,
                        _ => parseParmElement.ParmName
                    };

                return parseParmElement.ParmName;
            }

            /// <summary>
            /// Only SchoolName has a mapping; None falls to the default arm and returns the raw
            /// name.
            /// </summary>
            private enum GlobalValueType
            {
                None,
                SchoolName,
            }
        }
        
        /// <summary>
        /// Implemented by bag values that render a field chosen by a string key; the DPText parser
        /// calls it with the element's Value.
        /// </summary>
        public interface I_GetDataText
        {
            string GetDataText(string key);
        }
    }
}
