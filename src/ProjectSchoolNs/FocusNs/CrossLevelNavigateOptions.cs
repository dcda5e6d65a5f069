using System;
using System.Collections.Generic;
using UnityEngine;
#if ODIN_INSPECTOR
using Sirenix.OdinInspector;
#endif

namespace ProjectSchoolNs.FocusNs
{
	[Serializable]
	public struct CrossLevelNavigation
	{
		public CrossLevelNavMode CrossLevelNavMode;
#if ODIN_INSPECTOR
		[ShowIf(nameof(showContainers))]
#endif
		public FocusElementContainer[] Containers;
		public CrossLevelNavSelectMode CrossLevelNavSelectMode;
		public FocusElement[] CustomFocusElements;

		private bool showContainers =>
			this.CrossLevelNavMode is CrossLevelNavMode.Blacklist or CrossLevelNavMode.Whitelist;
	}

	public sealed class CrossLevelNavigateOptions
	{
		public IFocusContainer Root;
		public ICrossLevelNavigateOptionsHolder CrossLevelNavigateOptionsHolder;
		public readonly bool AllowNavigate;
		public readonly bool IsAll;
		public readonly bool IsWhiteList;
		public HashSet<FocusElementContainer> FocusElementContainers;

		public CrossLevelNavigateOptions(IFocusSubContainer focusSubContainer, CrossLevelNavigation crossLevelNavigation)
		{
			this.Root = focusSubContainer?.Root;
			this.AllowNavigate = this.Root != null;
			if (!this.AllowNavigate)
			{
				return;
			}

			this.IsAll = false;
			this.IsWhiteList = false;
			if (focusSubContainer is Component component)
			{
				this.CrossLevelNavigateOptionsHolder =
					component.gameObject.GetComponentInParent<CrossLevelNavigateOptionsHolder>();
			}
			
			switch (crossLevelNavigation.CrossLevelNavMode)
			{
				case CrossLevelNavMode.All:
					this.IsAll = true;
					break;
				case CrossLevelNavMode.Whitelist:
					this.AllowNavigate = false;
					this.IsWhiteList = true;
					this.IsAll = false;
					var containersWhitelist = crossLevelNavigation.Containers;
					if (containersWhitelist != null && containersWhitelist.Length > 0)
					{
						foreach (var container in containersWhitelist)
						{
							if (container)
							{
								this.FocusElementContainers ??= new HashSet<FocusElementContainer>(
									containersWhitelist.Length);
								this.FocusElementContainers.Add(container);
								this.AllowNavigate = true;
							}
						}
					}

					break;
				case CrossLevelNavMode.Blacklist:
				{
					this.AllowNavigate = false;
					this.IsWhiteList = false;
					this.IsAll = false;
					var containersBlacklist = crossLevelNavigation.Containers;
					if (containersBlacklist != null && containersBlacklist.Length > 0)
					{
						foreach (var container in containersBlacklist)
						{
							if (container)
							{
								this.FocusElementContainers ??= new HashSet<FocusElementContainer>(
									containersBlacklist.Length);
								this.FocusElementContainers.Add(container);
								this.AllowNavigate = true;
							}
						}
					}

					break;
				}
				case CrossLevelNavMode.None:
					this.AllowNavigate = false;
					break;
			}
		}

		public bool Check(FocusElementContainer focusElementContainer)
		{
			if (!AllowNavigate)
			{
				return false;
			}

			if (IsAll)
			{
				return true;
			}

			if (IsWhiteList)
			{
				if (!FocusElementContainers.Contains(focusElementContainer))
				{
					return false;
				}
			}
			else
			{
				if (FocusElementContainers.Contains(focusElementContainer))
				{
					return false;
				}
			}

			return true;
		}
		
		public void Release()
		{
			this.FocusElementContainers?.Clear();
			this.FocusElementContainers = null;
			this.CrossLevelNavigateOptionsHolder = null;
			this.Root = null;
		}
	}
}
