/*
 * Represents a placed procedural structure as a map area whose cells carry structure data rather
 * than block data. Its style is looked up from styleID on every access. Construction registers the
 * area, creates an agent furniture and a renderer, and takes the renderer's "Bound" list as
 * bounds. Adding or removing cells goes through ModifyPoints, which updates occupy, bounds, ground
 * and area ownership, then writes block flags selected by the style's pad mask through SetMapData,
 * then updates the navmesh and calls Refresh. Delete strips every cell before Destroy unregisters
 * the structure, and the furniture overrides do nothing.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.UtilitiesNs;
using Zennerix.Procedural;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map;
using Newtonsoft.Json;
using Zennerix.Map.Object;
using ProjectSchoolNs.CameraNs;

namespace Zennerix.Map
{
	//这个区域存放的不是方块数据，而是结构数据
	public class ProcedureStructure : Area
	{
		public ProceduralRenderer render;

		/// <summary>
		/// Created with this area's instanceId. It starts at the origin, Refresh moves it to the
		/// rounded area center, and SetMapData adds it to the areas on both sides of each window.
		/// </summary>
		public FurnitureInstance agent;//代理家具

		public long styleID;
		/// <summary>
		/// Holds the list returned by the renderer's "Bound" property, so render.UpdateInstance in
		/// Refresh works from these cells.
		/// </summary>
		public List<Vector3Int> bounds; //构成区域的球

		/// <summary>
		/// Not cached: each access asks the submodule again, so a change to styleID takes effect on
		/// the next read.
		/// </summary>
		public ProcedureStructureStyle style
		{
			get
			{
				Module<MapModule>.Instance.ProcedureStructureSubModule.TryGetStyle(styleID, out var structureStyle);
				return structureStyle;
			}
		}


		/// <summary>
		/// Replace makes Json.NET build a fresh list and pass it to the setter, so loaded cells go
		/// through AddAreaPoints and rebuild bounds, ground, block data and navmesh instead of only
		/// filling occupy.
		/// </summary>
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
		List<Vector3Int> serializableOccupy { get => occupy; set => AddAreaPoints(value); }

		public override bool haveWall => false;


		/// <summary>
		/// Needs styleID set first, because every step reads style; the constructor sets it before
		/// calling here.
		/// </summary>
		public void Inlt()
		{
			Module<MapModule>.Instance.AreaSubModule.RegisterArea(this);
			Module<MapModule>.Instance.ProcedureStructureSubModule.structureList.Add(this);
			if (style.agent != null)
			{
				agent = Module<MapModule>.Instance.MapFurnitureSubModule.CreateFurniture(style.agent.Id, instanceId);
			}
			else
			{
				agent = Module<MapModule>.Instance.MapFurnitureSubModule.CreateFurniture(1000, instanceId);
			}

			agent.Init(Vector3Int.zero, FourDirAxis.NegativeX, Vector3.one);

			render = ProceduralRendererUtility.GetRender(style.graph);
			// Creates an empty "Bound" list when the graph lacks one, so the cast below finds a
			// list.
			if (render.porperty.GetPorperty("Bound") == null)
			{
				render.porperty.SetPorperty("Bound", new List<Vector3Int>());
			}

			bounds = (List<Vector3Int>)render.porperty["Bound"].GetValue();
		}

		private readonly List<GameObject> GroundList = new List<GameObject>();

		public ProcedureStructure(long style) : base(0)
		{
			styleID = style;
			Inlt();
		}


		public override int AddAreaPoints(IList<Vector3Int> points)
		{
			return ModifyPoints(points, true);
		}

		public override int RemoveAreaPoints(IList<Vector3Int> points)
		{
			return ModifyPoints(points, false);
		}

		/// <summary>
		/// The floor is taken from the first point only, so the navmesh update covers that floor
		/// alone. change counts only cells that entered or left occupy: adding [a, b] when a is
		/// already occupied gives 1. When change is 0, block data and area ownership are still
		/// written, but the navmesh update and Refresh are skipped.
		/// </summary>
		int ModifyPoints(IList<Vector3Int> points, bool isAdd)
		{
			if (points.Count == 0) return 0;
			int floor = points[0].y;
			int change = 0;
			foreach (var vector3Int in points)
			{
				if (isAdd)
				{
					// Base
					if (!occupy.Contains(vector3Int))
					{
						change++;
						occupy.Add(vector3Int);
					}

					// Render
					if (!bounds.Contains(vector3Int))
					{
						bounds.Add(vector3Int);
						// Ground
						if (vector3Int.y == 0)
						{
							if (style.padGround)
							{
								Module<MapModule>.Instance.SetGround(vector3Int, style.padGroundID);
							}
						}
					}
				}
				else
				{
					if (occupy.Remove(vector3Int)) change++;
					if (bounds.Remove(vector3Int))
					{
						if (vector3Int.y == 0)
						{
							if (style.padGround)
							{
								Module<MapModule>.Instance.SetGround(vector3Int, 1);
							}
						}
					}
				}

				// Ownership is written for every point, whether or not it changed, and is cleared
				// to null on removal.
				Module<MapModule>.Instance.SetArea(vector3Int, isAdd ? this : null, true, false);
			}


			if (isAdd)
			{
				SetMapData(points, true);
			}
			else
			{
				ClearMapData(points);
			}


			// 更新地图寻路
			if (change > 0)
			{
				Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor, false, true);
				Refresh();
			}

			return change;
		}


		public void ClearMapData(IList<Vector3Int> point, bool InvokeAction = true)
		{
			SetMapData(point, false, InvokeAction, null);
		}

		public void SetMapData(IList<Vector3Int> point, bool InvokeAction = true, Dictionary<Block, int> oldStateBuffer = null)
		{
			SetMapData(point, true, InvokeAction, oldStateBuffer);
		}

		/// <summary>
		/// id is InstanceId when adding and 0 when clearing. Passing oldStateBuffer turns the call
		/// into a recording pass. TryAdd keeps the first state seen per block. MainFurniture,
		/// carpet, ceiling, transparency, area furniture, wall cuts and light are written only when
		/// no buffer is given.
		/// </summary>
		void SetMapData(IList<Vector3Int> point, bool add, bool InvokeAction, Dictionary<Block, int> oldStateBuffer)
		{
			var id = add ? InstanceId : 0;
			var needSet = oldStateBuffer == null;

			foreach (var vector3Int in point)
			{
				var blockBase = Module<MapModule>.Instance.GetBlock(vector3Int.x, vector3Int.y, vector3Int.z);
				if (blockBase != null)
				{
					//保存状态
					if (oldStateBuffer != null)
					{
						oldStateBuffer.TryAdd(blockBase, blockBase.State);
					}

					var padMask = (int)style.pad.PadMask;

					if ((padMask & (1 << 1)) != 0)
					{
						if (needSet)
						{
							blockBase.MainFurniture = id;
						}
					}

					if ((padMask & (1 << 15)) != 0)
					{
						if (needSet)
						{
							blockBase.haveCarpet = add;
						}
					}

					if ((padMask & (1 << 16)) != 0)
					{
						if (needSet)
						{
							blockBase.haveCeiling = add;
						}
					}


					foreach (var dir in EnumUtil<FourDirIndex>.values)
					{
						var i = DirToolKit.FourDirToIndex3(DirToolKit.FourDirAdded(DirToolKit.ToDirAxis(dir), FourDirAxis.None));

						// Shift binds looser than addition, so this tests bit 10 + dir: a
						// direction whose int value is 2 checks bit 12. The window test below uses
						// bit 6 + dir in the same way.
						if ((padMask & (1 << 10 + (int)dir)) != 0)
						{
							blockBase.SetWallPaper(i, id, needSet);
						}


						// A window spans two blocks, so side i of this block and the opposite side
						// i2 of the neighbour are set together. A missing neighbour skips the
						// window entirely.
						if ((padMask & (1 << 6 + (int)dir)) != 0)
						{
							var v = vector3Int + DirToolKit.DirVector(DirToolKit.FourDirAdded(FourDirAxis.None, DirToolKit.ToDirAxis(dir)));
							var blockBase2 = Module<MapModule>.Instance.GetBlock(v.x, v.y, v.z);

							if (blockBase2 != null)
							{
								//保存状态
								if (oldStateBuffer != null)
								{
									oldStateBuffer.TryAdd(blockBase2, blockBase2.State);
								}

								var i2 = DirToolKit.FourDirToIndex3(DirToolKit.FourDirAdded(DirToolKit.ToDirAxis(DirToolKit.Opposite(dir)), FourDirAxis.None));
								blockBase.SetWindow(i, id, needSet);
								blockBase2.SetWindow(i2, id, needSet);//占两个，需要修改对面的块


								//玻璃不关窗而降低的
								if (needSet)
								{
									var f = add ? style.transparency : 0;
									blockBase.SetWindowTransparency(i, f);
									blockBase2.SetWindowTransparency(i2, f);

									var area2 = Module<MapModule>.Instance.GetArea(v);
									var area = Module<MapModule>.Instance.GetArea(vector3Int);

									if (add)
									{
										if (area2 != null)
										{
											// When either area is this structure, the call reaches
											// the empty override below and does nothing.
											area2.AddFurniture(agent, InvokeAction);
										}

										if (area != null)
										{
											area.AddFurniture(agent, InvokeAction);
										}
									}
									else
									{
										if (area2 != null)
										{
											area2.RemoveFurniture(agent, InvokeAction);
										}

										if (area != null)
										{
											area.RemoveFurniture(agent, InvokeAction);
										}
									}
								}
							}
						}
					}


					// On add, each enabled direction gets its mask's Value.y as the wall cut. On
					// removal, the same directions are reset to 0.
					if (needSet)
					{
						if (add)
						{
							if (style.pad.WindowWallMaskID_N.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.PositiveZ, FourDirAxis.None)), style.pad.WindowWallMaskID_N.Value.y);
							}

							if (style.pad.WindowWallMaskID_E.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.PositiveX, FourDirAxis.None)), style.pad.WindowWallMaskID_E.Value.y);
							}

							if (style.pad.WindowWallMaskID_S.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.NegativeZ, FourDirAxis.None)), style.pad.WindowWallMaskID_S.Value.y);
							}

							if (style.pad.WindowWallMaskID_W.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.NegativeX, FourDirAxis.None)), style.pad.WindowWallMaskID_W.Value.y);
							}
						}
						else
						{
							if (style.pad.WindowWallMaskID_N.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.PositiveZ, FourDirAxis.None)), 0);
							}

							if (style.pad.WindowWallMaskID_E.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.PositiveX, FourDirAxis.None)), 0);
							}

							if (style.pad.WindowWallMaskID_S.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.NegativeZ, FourDirAxis.None)), 0);
							}

							if (style.pad.WindowWallMaskID_W.Enable)
							{
								Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(vector3Int, DirToolKit.FourDirAdded(FourDirAxis.NegativeX, FourDirAxis.None)), 0);
							}
						}
					}

					if (needSet)
					{
						// Adding and removing apply the same lightIntensity with opposite sign, so
						// a paired add and remove cancel out as long as the style does not change
						// in between.
						if (style.isLight)
						{
							blockBase.ModifyLightIntensity((add ? 1 : -1) * style.lightIntensity);
						}
					}
				}
			}
		}

		//不更新数据
		public void Refresh()
		{
			// Runs after occupy and bounds have changed. It rebuilds the collider, wall bound,
			// selection frame and render instance, then moves the agent.
			Module<MapModule>.Instance.MapCollider.UpdateProcedureStructure();
			wallbound = Module<MapModule>.Instance.RoomSubModule.GeneratorWallBound(this);
			GenSelectionFrame(style.selectBoundScale, style.selectBoundYScale, style.selectBoundYOffset);
			render.UpdateInstance(true);
			agent.pos = Vector3Int.RoundToInt(GetCenter()); //追加
		}


		public void Delete()
		{
			// The cells are copied to an array first, because ModifyPoints removes them from
			// occupy while looping over the points.
			RemoveAreaPoints(occupy.ToArray());
			Destroy();
		}

		/// <summary>
		/// Clears no block data or ground, so calling it without Delete leaves the cells' map state
		/// in place.
		/// </summary>
		public void Destroy()
		{
			isRelease = true; //手动释放UI选框
			if (agent != null)
			{
				Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(agent, false);
			}

			Module<MapModule>.Instance.AreaSubModule.UnregisterArea(this);


			Module<MapModule>.Instance.ProcedureStructureSubModule.structureList.Remove(this);

			if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget == this)
			{
				Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
			}
		}

		//清除该建筑所添加的地面
		public void ClearRoomGround()
		{
			// The list is emptied after destroying its objects, so a second call returns at once.
			if (GroundList.Count <= 0)
			{
				return;
			}

			for (int i = 0; i < GroundList.Count; i++)
			{
				if (GroundList[i])
				{
					UnityEngine.Object.Destroy(GroundList[i]);
				}
			}

			GroundList.Clear();
		}

		/// <summary>
		/// The no-op furniture overrides leave this area holding no furniture, including its own
		/// agent.
		/// </summary>
		public override void AddFurniture(ProjectSchoolNs.WorldNs.FurnitureInstance furniture, bool invokeAction)
		{
		}

		public override void FindFurnitures(FurnitureTypeSelectorV2 type,
			List<ProjectSchoolNs.WorldNs.FurnitureInstance> furnitureInstances)
		{
		}

		public override InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
		{
			return null;
		}

		public override string GetName()
		{
			return style.nameI18n.GetText();
		}

		public override MapLayer SelectedType => MapLayer.Road;

		public override void RemoveFurniture(ProjectSchoolNs.WorldNs.FurnitureInstance furniture, bool invokeAction)
		{
		}


		/// <summary>
		/// Returns the center when its rounded cell belongs to this area. Otherwise it returns the
		/// occupied cell closest to the center, and on a tie the first one in occupy order wins,
		/// because the comparison is strict.
		/// </summary>
		public Vector3 GetStructureCenter()
		{
			CalculationBoundAndCenter();
			var c = GetCenter();

			var minDistance = float.MaxValue;
			var r = c;
			bool direct = Module<MapModule>.Instance.GetArea(Mathf.RoundToInt(c.x), Mathf.RoundToInt(c.y), Mathf.RoundToInt(c.z)) != this;

			if (!direct)
			{
				r = c;
			}
			else
			{
				foreach (var vector3Int in occupy)
				{
					var v = Vector3.Distance(c, vector3Int);
					if (v < minDistance)
					{
						r = vector3Int;
						minDistance = v;
					}
				}
			}

			return r;
		}

		public override void Focus(float speed = 0.1f)
		{
			// Throws on an empty occupy list. The floor shown is the first occupied cell's y.
			Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(occupy[0].y, true);
			Module<CameraModule>.Instance.MainControl.MoveTo(TiledMapTransfrom.GridPosToworldPos(GetStructureCenter()), true, speed);
		}
	}
}
