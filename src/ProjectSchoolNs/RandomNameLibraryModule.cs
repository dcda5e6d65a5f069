/*
 * Builds and caches one name library per language code on first request. Character, school and cat
 * name generators are read from "<kind> <language>.json" files in L10n/00 under the project
 * directory, and any generator still missing is taken from the en-US library. GetCurrent picks the
 * library for the framework's current language.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.OrganizationalNs;
using Zennerix.CharacterSystem;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class RandomNameLibraryModule:Module<RandomNameLibraryModule>
    {
        public readonly Dictionary<string, LocalizedNameLibrary> libraries = new ();
        private LocalizedNameLibrary GetLibrary(string lan)
        {
            if (!libraries.TryGetValue(lan, out var library))
            {
                // The library is cached before any reading, so later calls and the en-US lookup
                // below reuse it. A generator that failed to load stays null in the cache.
                libraries[lan] = library= new LocalizedNameLibrary();
                var folder = Path.Combine(PathUtil.CurrentProjectDirectoy(), "L10n", "00");
                RandomNameGenerator Read(string name)
                {
                    var path = Path.Combine(folder, name + " " + lan + ".json");
                    // A missing file gives null. If parsing throws, the exception is logged and
                    // null is returned; if only Init throws, the parsed object is still returned.
                    if (!File.Exists(path)) return null;
                    RandomNameGenerator o = null;
                    try
                    {
                        o = JsonUtility.FromJson<RandomNameGenerator>(File.ReadAllText(path));
                        o.Init();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    return o;
                }
                if(Directory.Exists(folder))
                {
                    library.character = Read("CharacterName");
                    library.school = Read("SchoolName");
                    library.cat = Read("CatName");
                }
                // en-US itself never falls back, so its missing generators stay null. A language
                // such as fr-FR with no cat file takes en-US's cat generator.
                if(lan != "en-US")
                {
                    var fallback = GetLibrary("en-US");
                    library.character ??= fallback.character;
                    library.school ??= fallback.school;
                    library.cat ??= fallback.cat;
                }
            }

            return library;
        }

        public LocalizedNameLibrary GetCurrent()
        {
            var lan = Framework.I18nMgr.CurrentLanguage.Name;
            return GetLibrary(lan);
        }

        protected override void OnLoad()
        {
            base.OnLoad();
        }
    }
}
