/*
 * Name settings read from JSON with Newtonsoft's opt-in mode, so only the [JsonProperty] members
 * are loaded. GenerateName builds a name from a format's parts, and ConvertToV2 copies the formats
 * and pools into a RandomNameGenerator.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
[JsonObject(MemberSerialization.OptIn)]
public class RandomNameConfig
{
	[JsonProperty]
	// ReSharper disable once InconsistentNaming
	public Dictionary<string, TextBlock[]> namePool;

	[JsonProperty]
	public Dictionary<RandomNameType, NameFormat> formats = new();

	public string GenerateName(RandomNameType type = RandomNameType.none)
	{
		if (type == RandomNameType.none)
			type = formats.Keys.FirstOrDefault();
		if(!formats.TryGetValue(type, out var format) || format == null)
		{
			// An unknown or null format gives the enum name instead of a generated name.
			return type.ToString();
		}
		var name = "";
		var parts = format.parts;
		foreach (var partName in parts)
		{
			if (string.IsNullOrEmpty(partName))
				continue;
			// A part that names a pool is replaced by one entry drawn by its p weights, and any
			// other part is copied as literal text. For example, parts "surname", " ", "given"
			// give a drawn surname, a space and a drawn given name.
			if (namePool.ContainsKey(partName))
			{
				var probabilities = new List<float>();
				foreach (var textBlock in namePool[partName])
				{
					probabilities.Add(textBlock.p);
				}

				var curOne = ProbabilityTool.GetCurOne(probabilities);
				name += namePool[partName][curOne].name;
			}
			else
			{
				name += partName;
			}
		}

		return name;
	}

	public RandomNameGenerator ConvertToV2()
	{
		foreach ((var type, var format) in formats)
		{
			// Each format is stamped with its dictionary key's name so the key survives in the
			// flat array.
			format.type = type.ToString();
		}
		RandomNameGenerator rg = new()
		{
			formats = formats.Values.ToArray()
		};
		rg.namePartPools = new NamePartPool[namePool.Count];
		int i = 0;
		foreach ((var cpName, var cparts) in namePool)
		{
			rg.namePartPools[i++] = new NamePartPool {
				partName = cpName,
				parts = cparts,
			};
		}

		return rg;
		
	}
}
