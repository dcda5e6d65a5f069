/*
 * Loads game item templates on demand from configured asset paths and caches them by id and by
 * file name. It keeps every live item instance in ItemList, ages and expires those instances at
 * each day end, and counts daily sales of shop items. Each frame it works out where each visible
 * instance in ItemDrawList is, from the character, agent, slot, stack or furniture it is attached
 * to, or else its own position. It culls by floor and camera, then packs the result into shared
 * static scratch fields and passes it to AddPart for GPU instanced drawing. The module also holds
 * the saleable and manager-function unlock sets, builds UI item blocks, and saves and restores
 * instances and unlocks through the archive hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.GPUInstanceNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.GameItemNs
{
	public sealed class GameItemModule : Module<GameItemModule>, IUpdatable, IArchiveableModule
	{
		/// <summary>
		/// Maps a template id to its asset path. OnLoad fills it from the config, and
		/// TryGetGameItemById reads it when the id is not yet in loadedGameItems.
		/// </summary>
		private Dictionary<long, string> gameItemPaths = new Dictionary<long, string>();
		/// <summary>
		/// Maps an asset file name without extension to its full path, so "Items/Apple.asset" is
		/// stored under "Apple". If two paths share a file name, the later config entry wins.
		/// </summary>
		private Dictionary<string, string> gameItemName = new Dictionary<string, string>();

		/// <summary>
		/// Cache of loaded templates by id. Both TryGetGameItemById and TryGetGameItemByName write
		/// to it after a successful load.
		/// </summary>
		public Dictionary<long, GameItem> loadedGameItems = new Dictionary<long, GameItem>();

		/// <summary>
		/// Same cache keyed by file name without extension, matching the keys of gameItemName.
		/// </summary>
		public Dictionary<string, GameItem> loadedNamrGameItems = new Dictionary<string, GameItem>();

		/// <summary>
		/// Every live instance keyed by its instance id. CreateGameItem and archive loading add to
		/// it, RemoveGameItem removes from it, and OnDayStart ages its entries.
		/// </summary>
		public Dictionary<long, GameItemInstance> ItemList = new Dictionary<long, GameItemInstance>();

		/// <summary>
		/// Ids flagged IsShopItem in the config. ResetQuantityPurchased seeds a zero counter for
		/// each one.
		/// </summary>
		public HashSet<long> ShopItemIds { get; } = new();

		/// <summary>
		/// Instances that DrawItems walks each frame. Only the ones whose Visable is true reach
		/// DrawItem.
		/// </summary>
		public HashSet<GameItemInstance> ItemDrawList = new HashSet<GameItemInstance>();

		/// <summary>
		/// The box has centre 1 and size 2.3, so it spans -0.15 to 2.15 on each axis. DrawItem adds
		/// one to a projected point, so a coordinate between -1.15 and 1.15 passes.
		/// </summary>
		public Bounds CullingBound = new Bounds(new Vector3(1f, 1f, 1f), new Vector3(2.3f, 2.3f, 2.3f));

		public Dictionary<string, List<GameItemStack>> StackDic = new Dictionary<string, List<GameItemStack>>();

		/// <summary>
		/// Ids unlocked through UnlockItem or GetOrUnlockItem for saleable templates. They are
		/// saved and restored with the archive.
		/// </summary>
		private readonly HashSet<long> unlockedSaleableItems = new HashSet<long>();

		/// <summary>
		/// Ids unlocked for templates that are not saleable but have isManagerFunction set.
		/// </summary>
		private readonly HashSet<long> unlockedManagermentCoreItems = new HashSet<long>();

		public IReadOnlyCollection<long> UnlockedSaleableItems => unlockedSaleableItems;

		public IReadOnlyCollection<long> UnlockedManagermentCoreItems => unlockedManagermentCoreItems;

		/// <summary>
		/// Units sold today per shop item id. OnSellItem only adds to keys that already exist, and
		/// the table is reset at each day end.
		/// </summary>
		public Dictionary<long, int> QuantityPurchasedToday { get; } = new Dictionary<long, int>();

		private GameItemConfig gameItemConfig;

		public GameItemConfig GameItemConfig => gameItemConfig;

		[HideInInspector]
		public GPUInstanceDrawerGroup _Drawer;

		/// <summary>
		/// Raised by OnSellItem for any non-null item, whether or not it is a shop item.
		/// </summary>
		public event Action<GameItem> onSellItem;

		public Action<GameItem, CharacterEntity> onAddItemToCharacter;

		/// <summary>
		/// Set by DrawItem for each item. DrawItemWithCharacterAgent reads its fat value, so that
		/// method relies on DrawItem having run first for the same item.
		/// </summary>
		private CharacterEntity curCharacter;

		/// <summary>
		/// Static scratch values shared by every draw helper, the static ones included. Each call
		/// overwrites them, so they only hold meaning within a single draw call chain.
		/// </summary>
		private static GPUInstanceDrawer.InstanceObject tempCurObject;

		private static Vector4 tempPos;

		private static Vector4 tempRot;

		private static Vector4 tempCustomData;

		private static Vector4 tempCustomData2;

		private static Matrix4x4 offsetMatrix;

		private static int tempKey;

		private static int attachedPart;

		private static int tempTextureOffset;


		/// <summary>
		/// Shared result buffer. Both SearchByTempelete overloads clear and return this same list,
		/// so a returned result is replaced by the next search.
		/// </summary>
		private List<GameItemInstance> SearchContainer = new List<GameItemInstance>();

		/// <summary>
		/// Linear scan of ItemList that keeps the instances whose template is this exact reference.
		/// </summary>
		private List<GameItemInstance> SearchByTempelete(GameItem templete)
		{
			if (SearchContainer == null)
				SearchContainer = new List<GameItemInstance>();

			SearchContainer.Clear();
			foreach (KeyValuePair<long, GameItemInstance> item in ItemList)
			{
				if (item.Value.template == templete)
				{
					SearchContainer.Add(item.Value);
				}
			}

			return SearchContainer;
		}

		/// <summary>
		/// An instance matches when its template type shares at least one flag bit with type. For
		/// example, a type of 0b0110 matches a template type of 0b0010.
		/// </summary>
		private List<GameItemInstance> SearchByTempelete(GameItemSelfUseFuncationType type)
		{
			if (SearchContainer == null)
				SearchContainer = new List<GameItemInstance>();

			SearchContainer.Clear();
			foreach (KeyValuePair<long, GameItemInstance> item in ItemList)
			{
				if ((item.Value.template.type & type) != 0)
				{
					SearchContainer.Add(item.Value);
				}
			}

			return SearchContainer;
		}

		/// <summary>
		/// Rebuilds the template path tables and the shop id set from the config, then seeds the
		/// daily counters. It also subscribes to the time module's day end event.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad();
			QuantityPurchasedToday.Clear();
			gameItemConfig = GetConfig<GameItemConfig>();
			gameItemPaths.Clear();
			for (int i = 0; i < gameItemConfig.ItemConfigPaths.Count; i++)
			{
				ItemConfigReference itemConfigReference = gameItemConfig.ItemConfigPaths[i];
				// A duplicate id in the config overwrites the earlier path, so the last entry
				// wins.
				gameItemPaths[itemConfigReference.Id] = itemConfigReference.Path;
				if (itemConfigReference.IsShopItem)
				{
					ShopItemIds.Add(itemConfigReference.Id);
				}

				gameItemName[Path.GetFileNameWithoutExtension(itemConfigReference.Path)] = itemConfigReference.Path;
			}

			// Runs after the loop so that every shop id collected above gets a zero counter.
			ResetQuantityPurchased();
			// The OnDayStart handler is attached to the game day end event, so counter resets and
			// item aging happen as each day finishes.
			Module<TimeModule>.Instance.OnGameDayEnd += OnDayStart;
		}

		public void OnSellItem(GameItem gameItem, int count)
		{
			if (gameItem == null)
			{
				return;
			}
			// Only ids seeded by ResetQuantityPurchased are counted. If value is 3 and count is 2,
			// the stored value becomes 5. Items outside the table are not counted but still raise
			// onSellItem.
			if (QuantityPurchasedToday.TryGetValue(gameItem.Id, out int value))
			{
				QuantityPurchasedToday[gameItem.Id] = value + count;
			}
			onSellItem?.Invoke(gameItem);
		}

		private void ResetQuantityPurchased()
		{
			QuantityPurchasedToday.Clear();
			foreach (long item in ShopItemIds)
			{
				QuantityPurchasedToday.Add(item, 0);
			}
		}

		/// <summary>
		/// Ages every instance that is not in the school bag by one day. It deletes an instance
		/// once ManufactureDate reaches a positive expirationDate: with expirationDate 3, an item
		/// at 2 moves to 3 and is removed. An expirationDate of 0 never expires.
		/// </summary>
		private void OnDayStart(int day)
		{
			try
			{
				ResetQuantityPurchased();
				// Expired items are collected first and removed afterwards, because RemoveGameItem
				// changes ItemList, and ItemList.Values cannot be changed while it is being
				// enumerated.
				DeleteItemTempList.Clear();
				// The pooled set gives fast membership tests against the bag's items and goes back
				// to the pool when the scope is disposed.
				using(CollectionPool.HashSetScope<GameItemInstance> hashSetScope = CollectionPool.GetHashSetScope<GameItemInstance>(out HashSet<GameItemInstance> hashSet))
				{
					foreach (GameItemInstance schoolgameItem in Module<SchoolBagModule>.Instance.SchoolgameItem)
					{
						hashSet.Add(schoolgameItem);
					}
	
					foreach (GameItemInstance value in ItemList.Values)
					{
						if (!hashSet.Contains(value))
						{
							value.ManufactureDate++;
							if (value.template.expirationDate > 0 && value.ManufactureDate >= value.template.expirationDate)
							{
								DeleteItemTempList.Add(value);
							}
						}
					}
	
					if (DeleteItemTempList.Count > 0)
					{
						foreach (GameItemInstance deleteItemTemp in DeleteItemTempList)
						{
							// The inner try lets one failed deletion be logged without stopping
							// the others. The outer try keeps an error in the handler from
							// spreading to the event raiser.
							try
							{
								// An attached item is taken out of that character's bag before it
								// leaves ItemList.
								if (deleteItemTemp.TryGetAttachCharacter(out var ce))
								{
									ce.RemoveBagItem(deleteItemTemp);
								}
	
								RemoveGameItem(deleteItemTemp);
							}
							catch (Exception exception)
							{
								Debug.LogException(exception);
							}
						}
					}
				}

			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		/// <summary>
		/// Gives every live instance's behaviours their destroy callback, then empties the template
		/// caches, the instance table, the draw set and the name-to-path table.
		/// </summary>
		protected override void OnUnload()
		{
			foreach (var (_, instance) in ItemList)
			{
				if (!instance.behaviourList.IsNullOrEmpty())
				{
					foreach (GameItemBehaviour behaviour in instance.behaviourList)
					{
						behaviour?.OnDestory();
					}
				}
			}

			loadedGameItems.Clear();
			loadedNamrGameItems.Clear();
			ItemList.Clear();
			ItemDrawList.Clear();
			gameItemName.Clear();
			base.OnUnload();
		}

		/// <summary>
		/// Checks the id cache first. On a miss it loads the configured path and caches the result
		/// under both the id and the file name. A missing path or an asset that converts to false
		/// returns false with a null result.
		/// </summary>
		public bool TryGetGameItemById(long id, out GameItem gameItem)
		{
			if (loadedGameItems.TryGetValue(id, out gameItem))
			{
				return true;
			}

			if (gameItemPaths.TryGetValue(id, out var path))
			{
				GameItem loadedItem = Framework.AssetMgr.LoadAsset<GameItem>(path);
				if ((bool)loadedItem)
				{
					gameItem = loadedItem;
					loadedGameItems[id] = gameItem;
					loadedNamrGameItems[Path.GetFileNameWithoutExtension(path)] = gameItem;
					return true;
				}
			}

			gameItem = null;
			return false;
		}

		/// <summary>
		/// Name-based twin of TryGetGameItemById. After a load it caches under the loaded asset's
		/// own Id, not under an id from the config.
		/// </summary>
		public bool TryGetGameItemByName(string name, out GameItem gameItem)
		{
			if (loadedNamrGameItems.TryGetValue(name, out gameItem))
			{
				return true;
			}

			if (gameItemName.TryGetValue(name, out var path))
			{
				GameItem loadedItem = Framework.AssetMgr.LoadAsset<GameItem>(path);
				if ((bool)loadedItem)
				{
					gameItem = loadedItem;
					loadedGameItems[gameItem.Id] = gameItem;
					loadedNamrGameItems[Path.GetFileNameWithoutExtension(path)] = gameItem;
					return true;
				}
			}

			gameItem = null;
			return false;
		}

		public bool TryGetGameItemInstance(long itemInstanceId, out GameItemInstance item)
		{
			return ItemList.TryGetValue(itemInstanceId, out item);
		}

		/// <summary>
		/// Assigns a fresh unique id, registers the instance, and sets visibility. Dictionary.Add
		/// throws if that id is already present.
		/// </summary>
		public GameItemInstance CreateGameItem(GameItem template, Vector3 position, float rotation = 0f, bool visable = false)
		{
			long newUniqueLongId = Utilities.NewUniqueLongId();
			GameItemInstance gameItemInstance = new GameItemInstance(newUniqueLongId, template, position, rotation);
			ItemList.Add(newUniqueLongId, gameItemInstance);
			gameItemInstance.isVisable = visable;
			return gameItemInstance;
		}

		/// <summary>
		/// Returns null when the template id is unknown or its asset fails to load. Otherwise it
		/// does the same as the template overload.
		/// </summary>
		public GameItemInstance CreateGameItem(long templateId, Vector3 position, float rotation = 0f, bool visable = false)
		{
			if (!TryGetGameItemById(templateId, out var gameItem))
			{
				return null;
			}

			long newUniqueLongId = Utilities.NewUniqueLongId();
			GameItemInstance gameItemInstance = new GameItemInstance(newUniqueLongId, gameItem, position, rotation);
			ItemList.Add(newUniqueLongId, gameItemInstance);
			gameItemInstance.isVisable = visable;
			return gameItemInstance;
		}

		/// <summary>
		/// Hides the instance, gives its behaviours their destroy callback, and drops it from
		/// ItemList. A null item is ignored, and an id that is not registered makes the Remove call
		/// a no-op.
		/// </summary>
		public void RemoveGameItem(GameItemInstance item)
		{
			if (item == null)
			{
				return;
			}

			item.isVisable = false;
			if (!item.behaviourList.IsNullOrEmpty())
			{
				foreach (GameItemBehaviour behaviour in item.behaviourList)
				{
					behaviour?.OnDestory();
				}
			}

			ItemList.Remove(item.InstanceId);
		}

		private void Update()
		{
			DrawItems();
		}

		/// <summary>
		/// Computes the floor cutoff and the camera culling matrix once per frame and shares them
		/// with every DrawItem call.
		/// </summary>
		private void DrawItems()
		{
			Camera camera = Module<CameraModule>.Instance.CurrentControl.Camera;
			// For floor 0 this gives 3.535534 minus 0.1, which is 3.435534. For floor 1 it gives
			// 6.971068.
			float floorHeight = (Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor + 1) * 3.535534f;
			floorHeight -= 0.1f;
			Matrix4x4 cullingMatrix = camera.cullingMatrix;
			foreach (GameItemInstance itemD in ItemDrawList)
			{
				if (itemD.Visable)
				{
					DrawItem(itemD, in floorHeight, in cullingMatrix);
				}
			}
		}

		private enum ItemDrawType
		{
			normal,
			AttachCharacter,
			AttachFurniture,
			AttachSlot,
			AttachAgent,
			AttachStack
		}

		/// <summary>
		/// Chooses a draw type and world position in this order: character (an agent takes
		/// precedence), interactive slot, stack, furniture, otherwise the item's own position. It
		/// applies floor and camera culls, resolves the geometry and texture offset, then sends the
		/// item to the matching helper.
		/// </summary>
		private void DrawItem(GameItemInstance item, in float floorHeight, in Matrix4x4 viewCameraCullingMatrix)
		{
			ItemDrawType itemDrawType = ItemDrawType.normal;
			Vector3 worldPos = item.position;
			curCharacter = null;
			if (item.AttachedCharacterId != 0L && item.TryGetAttachCharacter(out CharacterEntity ce))
			{
				itemDrawType = ItemDrawType.AttachCharacter;
				curCharacter = ce;
				// A character-held item without an agent is skipped while the character is hidden.
				// With an agent, it is drawn at the agent's position.
				if (item.agent == null && !curCharacter.IsVisible)
				{
					return;
				}

				if (item.agent != null)
				{
					itemDrawType = ItemDrawType.AttachAgent;
					worldPos = item.agent.position;
				}
				else
				{
					worldPos = curCharacter.Position;
				}
			}
			else if (item.attachedInteractiveID != 0L && item.TryGetAttachSlot(out var slot))
			{
				itemDrawType = ItemDrawType.AttachSlot;
				if (!slot.gameObject.activeSelf)
				{
					return;
				}

				worldPos = slot.transform.position;
			}
			else
			{
				// This is a plain reference check followed by the stack's boolean conversion, so a
				// stack that has been referenced but destroyed falls through to the furniture
				// case.
				if ((object)item.attachStack != null && item.attachStack)
				{
					itemDrawType = ItemDrawType.AttachStack;
					// A stacked item is only drawn while its furniture exists and its scene object
					// is active.
					if (!item.TryGetAttachFurniture(out FurnitureInstance fi))
					{
						return;
					}
					if (!fi.Furnitureinstance)
					{
						return;
					}
					if (!fi.Furnitureinstance.activeSelf)
					{
						return;
					}
                    worldPos = item.attachStack.GetCurItemPosition(item);
				}
				else if (item.attachedfurnitureID != 0L && item.TryGetAttachFurniture(out FurnitureInstance fi))
				{
					itemDrawType = ItemDrawType.AttachFurniture;
					if (!fi.Furnitureinstance)
					{
						return;
					}

					if (!fi.Furnitureinstance.activeSelf)
					{
						return;
					}

					worldPos = fi.Furnitureinstance.transform.position;
				}
			}

			// Items above the current floor cutoff are hidden unless ignfloorCull is set.
			if (!item.ignfloorCull && worldPos.y > floorHeight)
			{
                return;
			}
			// Tests the base point and a point 2 units above it, and keeps the item if either
			// lands in the box. For example, projected (1.1, 0.5, 0.3) plus one is (2.1, 1.5,
			// 1.3), which is inside the 2.15 limit.
			if (!CullingBound.Contains(viewCameraCullingMatrix.MultiplyPoint(worldPos) + Vector3.one)
			    && !CullingBound.Contains(viewCameraCullingMatrix.MultiplyPoint(worldPos + new Vector3(0f, 2f, 0f)) +
			                              Vector3.one))
			{
                return;
			}
			// A per-instance geometry override takes precedence over the template's. A missing
			// GeoGroupConfig means nothing is drawn.
			GEOPartSelecterV2 geo = item.geoOverwride??item.template.GeoPartSelecter;
			GEOPartV2 geoPart = geo.part;
			GeoGroupConfig geoGroupConfig = geo.Config;
			if (geoGroupConfig == null)
			{
				return;
			}
			// A value of -1 means there is no override, and the template's TextureOffset is used.
			if (item.OverwrideTextureOffset != -1)
			{
				tempTextureOffset = item.OverwrideTextureOffset;
			}
			else
			{
				tempTextureOffset = item.template.TextureOffset;
			}

			switch (itemDrawType)
			{
				case ItemDrawType.normal:
					DrawItemDirect(ref geoPart, geoGroupConfig, item);
					break;
				case ItemDrawType.AttachCharacter:
					DrawItemWithCharacter(ref geoPart, geoGroupConfig, item, curCharacter);
					break;
				case ItemDrawType.AttachAgent:
					DrawItemWithCharacterAgent(ref geoPart, geoGroupConfig, item, item.agent);
					break;
				// The furniture transform's position is sent with w set to scaleMul. Its Euler
				// angles go in as the rotation, with w left at 0, and the animation key is 0.
				case ItemDrawType.AttachFurniture:
				{
					if (item.TryGetAttachFurniture(out FurnitureInstance fi) && (bool)fi.Furnitureinstance)
					{
						Transform furnitureTransform = fi.Furnitureinstance.transform;
						Vector4 overwridePos = furnitureTransform.position;
						overwridePos.w = item.scaleMul;
						Vector3 eulerAngles = furnitureTransform.rotation.eulerAngles;
						int overwrideKey = 0;
						DrawItemOverwrideData(ref geoPart, geoGroupConfig, overwridePos, eulerAngles, overwrideKey,
						                      item.currentHoldStyle);
					}
				}
					break;
				case ItemDrawType.AttachSlot:
				{
					if (item.TryGetAttachSlot(out InteractiveSlot s))
					{
						Transform slotTransform = s.transform;
						Vector4 overwridePos = slotTransform.position;
						overwridePos.w = item.scaleMul;
						Vector3 eulerAngles = slotTransform.rotation.eulerAngles;
						int overwrideKey = 0;
						DrawItemOverwrideData(ref geoPart, geoGroupConfig, overwridePos, eulerAngles, overwrideKey,
						                      item.currentHoldStyle);
					}
				}
					break;
				// For a stack, the scale is scaleMul times only the x component of the stack's
				// scale. For example, 1.5 times 0.5 gives 0.75.
				case ItemDrawType.AttachStack:
				{
					Vector4 overwridePos = item.attachStack.GetCurItemPosition(item);
					overwridePos.w = item.scaleMul * item.attachStack.GetCurItemScale(item).x;
					Vector3 eulerAngles = item.attachStack.GetCurItemRotation(item).eulerAngles;
					int overwrideKey = 0;
                    DrawItemOverwrideData(ref geoPart, geoGroupConfig, overwridePos, eulerAngles, overwrideKey, item.currentHoldStyle);
				}
					break;
			}
		}

		/// <summary>
		/// Packs the character's fat, stature and physique, plus the texture offset, into the
		/// custom data. The position w stays 1 because scaleMul goes into the offset matrix
		/// instead. The key comes from the character's TempKey and the bone from the hold style.
		/// </summary>
		public void DrawItemWithCharacter(ref GEOPartV2 geoPart, GeoGroupConfig config, GameItemInstance instance,
		                                  CharacterEntity curCharacter)
		{
			tempCustomData.x = curCharacter.CharacterInfo.Appearance.fat;
			tempCustomData.y = curCharacter.CharacterInfo.Appearance.Stature;
			tempCustomData.z = curCharacter.CharacterInfo.Appearance.Physique;
			tempCustomData.w = tempTextureOffset;
			tempPos.x = curCharacter.Position.x;
			tempPos.y = curCharacter.Position.y;
			tempPos.z = curCharacter.Position.z;
			tempPos.w = 1f;
			tempRot.x = 0f;
			tempRot.y = curCharacter.RotationY;
			tempRot.z = 0f;
			tempRot.w = 0f;
			tempKey = curCharacter.TempKey;
			offsetMatrix = Matrix4x4.TRS(instance.currentHoldStyle.positionOffset,
			                             Quaternion.Euler(instance.currentHoldStyle.rotateOffset),
			                             instance.currentHoldStyle.scaleOffset * instance.scaleMul);
			attachedPart = (int)instance.currentHoldStyle.bone;
			AddPart(ref geoPart, config, tempPos, tempRot, tempKey, tempCustomData, attachedPart, offsetMatrix,
			        tempCustomData2);
		}

		/// <summary>
		/// Same as the character path, but position, rotation, stature, physique and key come from
		/// the agent. Fat is still read from curCharacter.
		/// </summary>
		public void DrawItemWithCharacterAgent(ref GEOPartV2 geoPart, GeoGroupConfig config, GameItemInstance instance,
		                                       ActorFinder.ActorCharacterAgent agent)
		{
			tempCustomData.x = curCharacter.CharacterInfo.Appearance.fat;
			tempCustomData.y = agent.Appearance.Stature;
			tempCustomData.z = agent.Appearance.Physique;
			tempCustomData.w = tempTextureOffset;
			tempPos.x = agent.position.x;
			tempPos.y = agent.position.y;
			tempPos.z = agent.position.z;
			tempPos.w = 1f;
			tempRot.x = 0f;
			tempRot.y = agent.rotationY;
			tempRot.z = 0f;
			tempRot.w = 0f;
			tempKey = agent.animationKey;
			offsetMatrix = Matrix4x4.TRS(instance.currentHoldStyle.positionOffset,
			                             Quaternion.Euler(instance.currentHoldStyle.rotateOffset),
			                             instance.currentHoldStyle.scaleOffset * instance.scaleMul);
			attachedPart = (int)instance.currentHoldStyle.bone;
			AddPart(ref geoPart, config, tempPos, tempRot, tempKey, tempCustomData, attachedPart, offsetMatrix,
			        tempCustomData2);
		}

		/// <summary>
		/// Free-standing items carry their scale in the position's w and use an identity offset.
		/// They use key 0, attached part 17, and custom data (0, 0, 1, texture offset).
		/// </summary>
		public void DrawItemDirect(ref GEOPartV2 geoPart, GeoGroupConfig config, GameItemInstance instance)
		{
			tempCustomData.x = 0f;
			tempCustomData.y = 0f;
			tempCustomData.z = 1f;
			tempCustomData.w = tempTextureOffset;
			tempPos.x = instance.position.x;
			tempPos.y = instance.position.y;
			tempPos.z = instance.position.z;
			tempPos.w = instance.scaleMul;
			tempRot.x = 0f;
			tempRot.y = instance.rotationY;
			tempRot.z = 0f;
			tempRot.w = 0f;
			offsetMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
			tempKey = 0;
			attachedPart = 17;
			AddPart(ref geoPart, config, tempPos, tempRot, tempKey, tempCustomData, attachedPart, offsetMatrix,
			        tempCustomData2);
		}

		/// <summary>
		/// Used for furniture, slot and stack draws. The hold style's position offset is multiplied
		/// by the square root of 2: (0, 1, 0) becomes about (0, 1.414, 0). Scale is not multiplied
		/// by scaleMul here, because callers put it in overwridePos.w.
		/// </summary>
		public void DrawItemOverwrideData(ref GEOPartV2 geoPart, GeoGroupConfig config, Vector4 overwridePos,
		                                  Vector4 overwrideRot, int overwrideKey, HoldStyleV2 sltyle,
		                                  float overwrideStature = 0f, float overwridePhysique = 0.5f,
		                                  float overwrideFat = 0.5f)
		{
			tempCustomData.x = overwrideFat;
			tempCustomData.y = overwrideStature;
			tempCustomData.z = overwridePhysique;
			tempCustomData.w = tempTextureOffset;
			tempPos = overwridePos;
			tempRot = overwrideRot;
			tempKey = overwrideKey;
			offsetMatrix = Matrix4x4.TRS(sltyle.positionOffset*Mathf.Sqrt(2), Quaternion.Euler(sltyle.rotateOffset),
			                             sltyle.scaleOffset);
			attachedPart = (int)sltyle.bone;
			AddPart(ref geoPart, config, tempPos, tempRot, tempKey, tempCustomData, attachedPart, offsetMatrix,
			        tempCustomData2);
		}

		/// <summary>
		/// Static variant that takes the texture offset as a parameter instead of reading
		/// tempTextureOffset, so it can be called without a module instance or a prior DrawItem.
		/// </summary>
		public static void DrawItemOverwrideData(ref GEOPartV2 geoPart, GeoGroupConfig config, int textureOffset,
		                                  Vector4 overwridePos,
		                                  Vector4 overwrideRot, int overwrideKey, HoldStyleV2 sltyle,
		                                  float overwrideStature = 0f, float overwridePhysique = 0.5f,
		                                  float overwrideFat = 0.5f)
		{
			tempCustomData.x = overwrideFat;
			tempCustomData.y = overwrideStature;
			tempCustomData.z = overwridePhysique;
			tempCustomData.w = textureOffset;
			tempPos = overwridePos;
			tempRot = overwrideRot;
			tempKey = overwrideKey;
			offsetMatrix = Matrix4x4.TRS(sltyle.positionOffset*Mathf.Sqrt(2), Quaternion.Euler(sltyle.rotateOffset),
			                             sltyle.scaleOffset);
			attachedPart = (int)sltyle.bone;
			AddPart(ref geoPart, config, tempPos, tempRot, tempKey, tempCustomData, attachedPart, offsetMatrix,
			        tempCustomData2);
		}
		/// <summary>
		/// Packs one instance for the GPU drawer. GeoCfg x and y hold the geometry range, z the
		/// attach part and w the animation key. Every call reuses the same static object before
		/// passing it to AddInstanceObject.
		/// </summary>
		public static void AddPart(ref GEOPartV2 geoPart, GeoGroupConfig config, Vector4 pos, Vector4 rot, int key,
		                    Vector4 customData, int attechPart, Matrix4x4 offset, Vector4 customdata2)
		{
			tempCurObject.ControlID = config.ControlID;
			tempCurObject.GeoCfg.x = geoPart.GeoRange.x;
			tempCurObject.GeoCfg.y = geoPart.GeoRange.y;
			tempCurObject.GeoCfg.z = attechPart;
			tempCurObject.GeoCfg.w = key;
			tempCurObject.PosCfg = pos;
			tempCurObject.rotCfg = rot;
			tempCurObject.offsetTransform = offset;
			tempCurObject.CustomData2 = customdata2;
			tempCurObject.CustomData = customData;
			GPUInstanceDrawerGroup.AddInstanceObject(tempCurObject);
		}

		/// <summary>
		/// Per-frame hook from IUpdatable that drives drawing.
		/// </summary>
		public void OnUpdate(float dt)
		{
			Update();
		}



		/// <summary>
		/// Scratch list of expired instances, cleared at the start of each OnDayStart.
		/// </summary>
		private List<GameItemInstance> DeleteItemTempList = new List<GameItemInstance>();
		/// <summary>
		/// Per-template stack lists reused across RefreshItemStacks calls. Each call clears their
		/// contents but keeps their keys.
		/// </summary>
		private Dictionary<long, List<ItemStack>> gameItemInstances = new Dictionary<long, List<ItemStack>>();

		/// <summary>
		/// Groups the bag's instances by template id into stacks, skipping those rejected by
		/// canShow. It then replaces the contents of the caller's itemStacks with every template's
		/// stacks, in dictionary enumeration order.
		/// </summary>
		public void RefreshItemStacks(IList<GameItemInstance> bag, List<ItemStack> itemStacks,
		                              Func<GameItemInstance, bool> canShow = null)
		{
			foreach (var (_, stacks) in gameItemInstances)
			{
				stacks.Clear();
			}

			for (int i = 0; i < bag.Count; i++)
			{
				GameItemInstance gameItemInstance = bag[i];
				if (canShow != null && !canShow(gameItemInstance))
				{
					continue;
				}

				if (!gameItemInstances.TryGetValue(gameItemInstance.template.Id, out List<ItemStack> templateStacks))
				{
					templateStacks = new List<ItemStack>();
					gameItemInstances[gameItemInstance.template.Id] = templateStacks;
				}

				bool foundRoom = false;
				int maxStack = gameItemInstance.template.MaxStack;
				for (int j = 0; j < templateStacks.Count; j++)
				{
					ItemStack itemStack = templateStacks[j];
					if (itemStack.Count < maxStack)
					{
						itemStack.Count++;
						templateStacks[j] = itemStack;
						foundRoom = true;
					}
				}

				if (!foundRoom)
				{
					templateStacks.Add(new ItemStack(gameItemInstance.template, 1));
				}
			}

			itemStacks.Clear();
			foreach (var (_, item) in gameItemInstances)
			{
				itemStacks.AddRange(item);
			}
		}

		/// <summary>
		/// Stores the sources on the template first. Clothing goes to the cloth module. Saleable
		/// items are checked before manager-function items, and anything else returns false. It
		/// returns true only when the id was newly added.
		/// </summary>
		public bool UnlockItem(GameItem item, I_GameContentSources sources = null)
		{
			if (!item)
			{
				return false;
			}

			item.sources = sources;
			if (item is CharacterPartGroup group)
			{
				return Module<ClothModule>.Instance.UnlockGroup(group);
			}

			if (item is CharacterPart part)
			{
				return Module<ClothModule>.Instance.UnlockPart(part);
			}

			HashSet<long> hashSet;
			if (item.saleable)
			{
				hashSet = unlockedSaleableItems;
			}
			else
			{
				if (!item.isManagerFunction)
				{
					return false;
				}

				hashSet = unlockedManagermentCoreItems;
			}

			return hashSet.Add(item.Id);
		}

		/// <summary>
		/// Mirror of UnlockItem. It clears sources and returns true only when the id was actually
		/// in its set.
		/// </summary>
		public bool RelockItem(GameItem item)
		{
			if (!item)
			{
				return false;
			}

			item.sources = null;
			if (item is CharacterPartGroup group)
			{
				return Module<ClothModule>.Instance.RelockGroup(group);
			}

			if (item is CharacterPart part)
			{
				return Module<ClothModule>.Instance.RelockPart(part);
			}

			HashSet<long> hashSet;
			if (item.saleable)
			{
				hashSet = unlockedSaleableItems;
			}
			else
			{
				if (!item.isManagerFunction)
				{
					return false;
				}

				hashSet = unlockedManagermentCoreItems;
			}

			return hashSet.Remove(item.Id);
		}

		/// <summary>
		/// Like UnlockItem, but ignores results, does not touch sources, and puts items that are
		/// neither clothing, saleable nor manager-function into the school bag.
		/// </summary>
		public void GetOrUnlockItem(GameItem item)
		{
			if (!item)
			{
				return;
			}

			if (item is CharacterPartGroup group)
			{
				Module<ClothModule>.Instance.UnlockGroup(group);
			}
			else if (item is CharacterPart part)
			{
				Module<ClothModule>.Instance.UnlockPart(part);
			}
			else if (item.saleable)
			{
				unlockedSaleableItems.Add(item.Id);
			}
			else if (item.isManagerFunction)
			{
				unlockedManagermentCoreItems.Add(item.Id);
			}
			else
			{
				Module<SchoolBagModule>.Instance.AddItem(item);
			}
		}


		public bool CheckItemIsUnlock(GameItem gameItem)
		{
			if (gameItem is CharacterPart part)
			{
				return Module<ClothModule>.Instance.unlockPart.Contains(part);
			}

			if (gameItem is CharacterPartGroup group)
			{
				return Module<ClothModule>.Instance.unlockSet.Contains(group);
			}

			// Saleable items are checked before manager-function items, matching the order in
			// UnlockItem.
			if (gameItem.saleable)
			{
				return unlockedSaleableItems.Contains(gameItem.Id);
			}

			return gameItem.isManagerFunction && unlockedManagermentCoreItems.Contains(gameItem.Id);
		}

		/// <summary>
		/// Returns null when the id cannot be resolved to a template.
		/// </summary>
		public GameItemBlock CreateUIItem(long gameItemId, Transform root, string templete = "")
		{
			if (!TryGetGameItemById(gameItemId, out GameItem gameItem))
			{
				return null;
			}

			return CreateUIItem(gameItem, root, templete);
		}

		/// <summary>
		/// Part groups always use the "CharacterPartGroupItemBlock" template. An empty template
		/// name falls back to "GameItemBlock".
		/// </summary>
		public GameItemBlock CreateUIItem(GameItem template, Transform root, string templete = "")
		{
			if (template is CharacterPartGroup)
			{
				templete = "CharacterPartGroupItemBlock";
			}

			return ObjectTable.GetUIDataInstanceComponment<GameItemBlock>(
			                                                              string.IsNullOrEmpty(templete)
				                                                              ? "GameItemBlock"
				                                                              : templete,
			                                                              UILayer.MiddleUI, root);
		}
#region Archive

		/// <summary>
		/// A new archive restores nothing. Otherwise it rebuilds each saved instance whose template
		/// still loads, restores attachments and legacy ids, and reads dynamic properties. It then
		/// adds the saved unlock ids to the current sets.
		/// </summary>
		void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
		{
			if (archiveContext.IsNewArchive)
			{
				return;
			}

			var data = archiveContext.GetData<GameItemModuleArchiveData>();
			// Collects the instance ids saved in the school bag into a pooled set, which is
			// returned when the method ends.
			using var x = archiveContext.GetData<SchoolBagModule.SchoolBagModuleArchiveData>().ItemInstanceIds
			                            .ToPoolHashSet(out var instanceIdsSet);
			for (int i = 0; i < data.Items.Count; i++)
			{
				Item_PO item = data.Items[i];
				if (!TryGetGameItemById(item.Id, out GameItem gameItem))
				{
					continue;
				}
				// A non-mission instance outside the bag is skipped when its template has a
				// SelectableGameItem or CleanRobot behaviour. Instances in the bag and mission
				// items are always restored.
				if (gameItem.behaviour!=null && !instanceIdsSet.Contains(item.InstanceId))
				{
					if(!item.IsMissionItem){
						bool hasSelectableOrCleanRobot = false;
						foreach (var behaviour in gameItem.behaviour)
						{
							if(behaviour is SelectableGameItem || behaviour is CleanRobot)
							{
								hasSelectableOrCleanRobot = true;
								break;
							}
						}
						if(hasSelectableOrCleanRobot)
							continue;
					}
    			}
                var instance = new GameItemInstance(item.InstanceId, gameItem, item.Position, item.Rotation);
				instance.isVisable = item.visable;
				instance.ManufactureDate = item.ManufactureDate;
				instance.currentHoldStyle.bone              = item.currentHoldStyle.bone;
				instance.currentHoldStyle.positionOffset    = item.currentHoldStyle.positionOffset;
				instance.currentHoldStyle.rotateOffset      = item.currentHoldStyle.rotateOffset;
				instance.currentHoldStyle.scaleOffset       = item.currentHoldStyle.scaleOffset;
				instance.AttachedCharacterId                = item.AttachCharacterId;
				// Older saves stored the character as a GUID. It is converted only when the newer
				// id field is zero.
				if (instance.AttachedCharacterId == 0 && !item.AttachCharacterGuid.IsEmpty)
				{
					#pragma warning disable CS0612 // Type or member is obsolete
					instance.AttachedCharacterId            = item.AttachCharacterGuid.ToGuid().ConvertGuid2Int64();
					#pragma warning restore CS0612 // Type or member is obsolete
				}
				instance.attachedfurnitureID                = item.attachedfurnitureID;
				instance.attachedInteractiveID              = item.attachedInteractiveID;
				// Every slot on the furniture whose id matches gets attached. The loop does not
				// stop at the first match.
				if (instance.attachedInteractiveID != 0 && instance.attachedfurnitureID != 0)
				{
					FurnitureInstance furnitureById =
						Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureByInstanceId(instance
							                                                                      .attachedfurnitureID);
					
					if (furnitureById != null)
					{
						foreach (InteractiveSlot interactiveSlot in furnitureById.interactiveSlot)
						{
							if (interactiveSlot.id == instance.attachedInteractiveID)
							{
								instance.AttchInteractiveSlot(interactiveSlot);
							}
						}
					}
				}

				// Furniture attachment runs even when a slot was attached above. A furniture id
				// that cannot be found leaves the instance unattached.
				if (instance.attachedfurnitureID != 0)
				{
					FurnitureInstance furnitureById =
						Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureByInstanceId(instance
							                                                                      .attachedfurnitureID);
					if (furnitureById != null)
					{
						instance.AttchFurniture(furnitureById);
					}
				}

				instance.owner                              = item.OwnerId;
				if (instance.owner == 0 && !item.owner.IsEmpty)
				{
					#pragma warning disable CS0612 // Type or member is obsolete
					instance.owner                          = item.owner.ToGuid().ConvertGuid2Int64();
					#pragma warning restore CS0612 // Type or member is obsolete
				}
				// Properties are keyed by the instance id as a string, the same key OnSaveArchive
				// writes with.
				instance.DynamicProperty.ReadBySVD(data.SerializeValueDict, item.InstanceId.ToString());
				// The indexer overwrites any instance already registered under this id instead of
				// throwing.
				ItemList[item.InstanceId] = instance;
			}

			// Older saves may lack these arrays. The saved ids are merged into whatever the sets
			// already hold.
			if (data.unlockedSaleableItems != null)
			{
				unlockedSaleableItems.AddRange(data.unlockedSaleableItems);
			}

			if (data.unlockedManagermentCoreItems != null)
			{
				unlockedManagermentCoreItems.AddRange(data.unlockedManagermentCoreItems);
			}
		}

		[Serializable]
		[ArchiveDataIdentity("Item.ItemData")]
		public class GameItemModuleArchiveData: ArchiveData
		{
			public long[] unlockedSaleableItems;
			public long[] unlockedManagermentCoreItems;
			public List<Item_PO> Items = new List<Item_PO>();
			public SerializeValueDict SerializeValueDict;
		}

		[Serializable]
		public class Item_PO
		{
			public long InstanceId;
			public long Id;
			public Vector3 Position;
			public float Rotation;
			
			[Obsolete("use AttachCharacterId")]
			public SerializedGuid AttachCharacterGuid;
			public long AttachCharacterId;
			public long attachedfurnitureID;
			public long attachedInteractiveID;

			[Obsolete("use OwnerId")]
			public SerializedGuid owner;
			public bool visable;
			public long OwnerId;
			public int ManufactureDate;
			public HoldStylePO currentHoldStyle;
			public bool IsMissionItem;
		}

		[Serializable]
		public struct HoldStylePO{
			public CharacterBonePart bone;
			public Vector3 positionOffset;
			public Vector3 rotateOffset;
			public Vector3 scaleOffset;
		}
		
		/// <summary>
		/// Writes only instances with NeedSave set. The obsolete GUID fields are left at their
		/// defaults, so only the id fields carry character and owner links. It then snapshots both
		/// unlock sets as arrays.
		/// </summary>
		void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            GameItemModuleArchiveData data = archiveContext.GetData<GameItemModuleArchiveData>();
            data.Items?.Clear();
            foreach (var (_, value) in ItemList)
            {
                if (value.NeedSave)
                {
					Item_PO item = new Item_PO
					{
						Id = value.template.Id,
						InstanceId = value.InstanceId,
						Position = value.position,
						Rotation = value.rotationY,
						AttachCharacterGuid = default,
						AttachCharacterId = value.AttachedCharacterId,
						attachedfurnitureID = value.attachedfurnitureID,
						attachedInteractiveID = value.attachedInteractiveID,
						owner = default,
						OwnerId = value.owner,
						ManufactureDate = value.ManufactureDate,
						IsMissionItem = value.IsMissionItem,
						currentHoldStyle = {
							bone = value.currentHoldStyle.bone,
							positionOffset = value.currentHoldStyle.positionOffset,
							rotateOffset = value.currentHoldStyle.rotateOffset,
							scaleOffset = value.currentHoldStyle.scaleOffset
						},
						visable = value.Visable
                    };
					// Uses the instance id string as the key, matching ReadBySVD on load.
					value.DynamicProperty.WriteToSVD(data.SerializeValueDict, value.InstanceId.ToString());
                    data.Items.Add(item);
                }
            }
            data.unlockedSaleableItems = unlockedSaleableItems.ToArray();
            data.unlockedManagermentCoreItems = unlockedManagermentCoreItems.ToArray();
        }
#endregion
    }
}
