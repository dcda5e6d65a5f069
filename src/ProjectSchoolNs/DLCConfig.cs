/*
 * Describes one DLC as a Unity asset: display data plus the content it unlocks. UnlockDLC unlocks
 * the bundle in unlockOnLoad, naming this asset as the source, and attaches each techAttachList
 * bundle to its technology entry. RelockDLC relocks those bundles and removes them from the
 * technology nodes found in every game mode's graphs. The getters make the asset an
 * I_GameContentSources, so unlocked content can point back to it for display.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using Zennerix.School.Subject;
using Newtonsoft.Json;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;


namespace ProjectSchoolNs
{
	[CreateAssetMenu(menuName = "DataTable/DLC/DLCConfig")]
	public class DLCConfig : ScriptableObject ,I_GameContentSources
	{
		[UniqueId]
		public long DLCId;
		public int Version;
		public ChannelIDElement[] channelID;
		public I18nText DLCName;

		[Multiline]
		public I18nText DLCDesc;
		public Sprite DLCIcon;
		public Sprite DLCIconBig;
		public Sprite DLCPost;
		public Color BoardColor;
		public bool showInDlcList = true;

		/// <summary>
		/// Optional; both UnlockDLC and RelockDLC skip it when null.
		/// </summary>
		[SerializeReference]
		public UnlockDataContent unlockOnLoad;

		/// <summary>
		/// Each entry pairs a technology id with a bundle that is attached to that technology
		/// rather than unlocked at once.
		/// </summary>
		public TechNodeAttachContent[] techAttachList;

		[SerializeReference]
		public long[] map;

		
		/// <summary>
		/// redPoint is passed through to the unlock calls. An attach entry is skipped when its
		/// technology id is not found or its content is null. Otherwise the attach list is created
		/// on first use and the pair (this DLC, content) is appended.
		/// </summary>
		public void UnlockDLC(bool redPoint)
		{
			unlockOnLoad?.UnlockContent(redPoint, this);
			foreach (TechNodeAttachContent item in techAttachList)
			{
				TechnologyModule.Instance.TryGetTechnologyItemInfo(item.id, out var info);
				if (info != null && item.content != null)
				{
					info.Data.AttachContent ??= new List<(I_GameContentSources, UnlockDataContent)>();
					info.Data.AttachContent.Add((this, item.content));
				}
			}
		}

		public void RelockDLC()
		{
			unlockOnLoad?.RelockContent();
			// Both pooled collections are handed back when the method exits, through the using
			// declarations.
			using var dictScope = CollectionPool.GetCollectionScope(out Dictionary<long, TechnologyNode> techDict);
			using var hashSetScope = CollectionPool.GetHashSetScope(out HashSet<TechnologyGraph> technologyGraphs);
			// 领域
			var gameMode = Framework.ConfigMgr.GetConfig<GameModeModuleConfig>();
			if (gameMode != null)
			{
				var gameModeConfigs = gameMode.GameModeConfigs;
				if (gameModeConfigs is { Length: > 0 })
				{
					foreach (GameModeConfig domainConfig in gameModeConfigs)
					{
						if (domainConfig && domainConfig.TechnologyConfig)
						{
							Collect(domainConfig.TechnologyConfig.MainTechnology);
							var subTechnologies = domainConfig.TechnologyConfig.SubTechnologies;
							if (subTechnologies is { Length: > 0 })
							{
								foreach (TechnologyGraph graph in subTechnologies)
								{
									Collect(graph);
								}
							}
						}
					}
				}
			}

			// Removal compares the bundle by reference, so only pairs holding this exact content
			// object are dropped from the node, whatever source they name.
			foreach (var content in techAttachList)
			{
				if (content.content != null)
				{
					content.content.RelockContent();
					if (techDict.TryGetValue(content.id, out var node))
					{
						node.AttachContent?.RemoveAll(t => t.Item2 == content.content);
					}
				}
			}

			return;
			// Indexes every TechnologyNode of a graph by Id. Graphs that fail the bool check, such
			// as null ones, are skipped. The set stops a graph shared by several game modes from
			// being walked twice, and a later node with an existing Id replaces the earlier one.
			void Collect(TechnologyGraph technologyGraph)
			{
				if (!(bool)technologyGraph)
				{
					return;
				}

				if (!technologyGraphs.Add(technologyGraph))
				{
					return;
				}

				foreach (var xNode in technologyGraph.nodes)
				{
					if (xNode is TechnologyNode node && node)
					{
						techDict[node.Id] = node;
					}
				}
			}
		}

		public Sprite GetIcon => DLCIcon;
		public string GetTypeName => Framework.I18nMgr.GetText("DLC");
		public string GetName => DLCName.GetText();

		public Color GetBoardColor => BoardColor;
	}

	/// <summary>
	/// Pairs a channel name with a numeric channel id; NewOne takes the name first.
	/// </summary>
	[Serializable]
	public struct ChannelIDElement
	{
		public ulong id;
		public string channelName;
		public static ChannelIDElement NewOne(string _channelName,ulong _id )
		{
			return new ChannelIDElement
			{
				channelName = _channelName,
				id = _id,
			};
		}
	}
}
