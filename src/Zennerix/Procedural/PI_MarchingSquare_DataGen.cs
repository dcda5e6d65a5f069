/*
 * Converts grid points from the GridPointLink port into marching-square instance records for the
 * wall nodes. A dictionary of GridData is tried first and passed with differentStyleMode to
 * GenMarchingSquareTiledStyle. Only when that is missing or empty is the same port read as a plain
 * list of Vector3Int for GenMarchingSquareTiled. With DataResize equal to 2 the grid is halved
 * before either generator runs.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Zennerix.Procedural {
	[Node.NodeWidth(300)]
	public class PI_MarchingSquare_DataGen : ProceduralInstanceNodeBase {
		[Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, connectionType = ConnectionType.Override)] public ProceduralLink GridPointLink;
		[Output(ShowBackingValue.Never, ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Multiple)] public ProceduralLink outputData;
		public ProceduralUtility.DifferentStyleMode differentStyleMode = ProceduralUtility.DifferentStyleMode.None;
		[Tooltip("building的size在BuildingStyle里配置")]public bool isBuilding = false;
		/// <summary>
		/// Only the value 2 changes behavior; with isBuilding set, ProcessData overwrites this
		/// field and the new value persists.
		/// </summary>
		public int DataResize = 1;

		public override void ProcessData() {
			base.ProcessData();
			var GridPointList = GetInputValue<Dictionary<Vector3Int, ProceduralUtility.GridData>>("GridPointLink");
			if (GridPointList != null && GridPointList.Count > 0) {
				Dictionary<Vector3Int, ProceduralUtility.GridData> resizeData;
				if (isBuilding) {
					var balcony = (graph as ProceduralGraph).Porperty.GetPorpertyValue("balcony", false);
					if (balcony) {
						DataResize = 1;
					} else {
						// The first value whose style lookup is non-null decides DataResize for
						// the whole grid; if none is found the previous value stays.
						foreach (var item in GridPointList.Values) {
							var styleData = ProjectSchoolNs.WorldNs.BuildingSubModule.GetBuildingStyleById(item.id);
							if (styleData != null) {
								DataResize = styleData.size;
								break;
							}
						}
					}
				}
				if (DataResize == 2) {
					resizeData = new Dictionary<Vector3Int, ProceduralUtility.GridData>();
					foreach (var item in GridPointList) {
						var index = item.Key;
						// C# integer division truncates toward zero, so x = 0, 1 and 2 all map to
						// 0 and x = 3 and 4 map to 1, while y is kept; the first entry reaching a
						// halved key wins.
						var adjustedIndex = new Vector3Int((index.x - 1) / 2, item.Key.y, (index.z - 1) / 2);
						if (!resizeData.ContainsKey(adjustedIndex)) {
							resizeData.Add(adjustedIndex, item.Value);
						}
					}
				} else {
					resizeData = GridPointList;
				}
				data.InstanceObjects.AddRange(ProceduralUtility.GenMarchingSquareTiledStyle(resizeData, differentStyleMode));
			} else {
				var GridPointList_V = GetInputValue<List<Vector3Int>>("GridPointLink");
				if (GridPointList_V != null) {
					List<Vector3Int> resizeData;
					if (DataResize == 2) {
						resizeData = new List<Vector3Int>();
						foreach (var item in GridPointList_V) {
							var index = item;
							var adjustedIndex = new Vector3Int((index.x - 1) / 2, item.y, (index.z - 1) / 2);
							if (!resizeData.Contains(adjustedIndex)) {
								resizeData.Add(adjustedIndex);
							}
						}
					} else {
						resizeData = GridPointList_V;
					}
					var markingResult = ProceduralUtility.GenMarchingSquareTiled(resizeData);
					foreach (var item in markingResult) {
						// Each result pairs a position in Item1 with a case value in Item2; the
						// case goes into the y of the last Vector4 argument.
						GPUInstancingObject insobj = new GPUInstancingObject(0, Vector4.zero, Helpers.MergeV3AndFloat(item.Item1), Vector4.zero, new Vector4(0, item.Item2, 0, 0));
						data.InstanceObjects.Add(insobj);
					}
				}
			}
		}

		/// <summary>
		/// Every read of outputData reruns ProcessData; any other port returns null.
		/// </summary>
		protected override object OnGetValue(NodePort port) {
			if(port.fieldName == "outputData") {
				this.ProcessData();
				return data;
			} else {
				return null;
			}
		}

		public override void DrawPreview(Transform transform) {
		}
	}
}
