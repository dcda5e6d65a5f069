/*
 * Lists DLCs as lightweight entries. Each DLCPathConfig repeats a DLC's id, version, channels,
 * texts, icons and list visibility, plus a configPath string. DLCConfigCollectionConfig holds
 * these entries in configMapper as a config asset.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.ExcelUtilities;
using UnityEngine;
namespace ProjectSchoolNs
{
	[Serializable]
	public class DLCPathConfig 
	{
		public long id;
		public int Version;
		[CompoundExcelProperty(null)]
		public string debugName;
		public string configPath;
		public ChannelIDElement[] chaneel;
		public I18nText DLCName;

		public I18nText DLCDesc;

		public Sprite DLCIcon;
		public Sprite DLCIconBig;
		public bool showInDlcList;
	}
	
	[CreateAssetMenu(menuName = "DataTable/DLC/DLCConfigCollectionConfig")]
	public class DLCConfigCollectionConfig : ScriptableObject,IConfig,IBeforeBuildConfig
	{
		[I18nText]
		public List<DLCPathConfig> configMapper;
	}
}
