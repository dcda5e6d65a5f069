/*
 * Builds random names from serialized formats and part pools. Init indexes formats by their parsed
 * RandomNameType and indexes pools by part name. Init must run first, because GenerateName reads
 * only these dictionaries. GenerateName walks a format's parts and replaces each part that names a
 * pool with one weighted-random entry from that pool. Any other part is kept as literal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class RandomNameGenerator
{
    public NameFormat[] formats;
    public NamePartPool[] namePartPools;

    public readonly Dictionary<RandomNameType, NameFormat> formatDict = new();

    public readonly Dictionary<string, TextBlock[]> partPoolDict = new();

    public void Init(){
        if(formats != null){
            foreach (var format in formats)
            {
                // Formats whose type string fails to parse are skipped, and a later format with
                // the same type overwrites an earlier one.
                if(Enum.TryParse(format.type, out RandomNameType type)){
                    formatDict[type] = format;
                }
            }
        }

        if(namePartPools != null){
            foreach (var item in namePartPools)
            {
                partPoolDict[item.partName] = item.parts;
            }
        }
    }

    public string GenerateName(RandomNameType type = RandomNameType.none)
    {
        if(type is RandomNameType.none){
            type = formatDict.Keys.FirstOrDefault();
        }
        // When no format is registered for the type, the enum name itself is returned as the name.
        if(!formatDict.TryGetValue(type, out var format) || format == null){
            return type.ToString();
        }
        string name = string.Empty;
        foreach (var part in format.parts)
        {
            if(partPoolDict.ContainsKey(part)){
                List<float> probabilities = new List<float>();
                foreach (var item in partPoolDict[part])
                {
                    probabilities.Add(item.p);
                }
                // Each entry's p is passed in array order as its weight, so the returned index
                // lines up with the pool array; for parts ["Family", " ", "Given"], where the
                // first and last are pools, the result is one pick, a space, and another pick.
                int index = ProbabilityTool.GetCurOne(probabilities);
                name += partPoolDict[part][index].name;
            }
            else{
                name += part;
            }
        }
        return name;
    }
}

[Serializable]
public struct TextBlock{
    /// <summary>
    /// Relative weight of this entry within its pool.
    /// </summary>
    public float p;
    public string name;
    public TextBlock(float p, string name)
    {
        this.p = p;
        this.name = name;
    }
}

[Serializable]
public class NameFormat{
    public string type;
    public string[] parts;
    public string defaultName;
}

[Serializable]
public class NamePartPool{
    public string partName;
    public TextBlock[] parts;
}
