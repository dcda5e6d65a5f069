/*
 * Turns marching-square case records into building wall instances. Each input object whose style
 * id is registered in BuildingSubModule.styleDic yields up to three GPU instances: a middle, a
 * ground and a top piece. These are picked from that style's tile arrays by the case index in
 * CustomData.y. Grid positions go to world space with one size and offset for the whole batch,
 * taken from the largest registered style id, or a unit size with a half-cell offset when the
 * graph's balcony property is set. Collider boxes from colliderDict are appended to data.bounds
 * for size-1 styles, and every read of outputData reruns ProcessData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XNode;

namespace Zennerix.Procedural {
	[Node.NodeWidth(600)]
	public class PI_MarchingSquare_BuildingWall : ProceduralInstanceNodeBase {
		[Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Override)] public ProceduralLink inputData;
		[Output(ShowBackingValue.Never, ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict, connectionType = ConnectionType.Multiple)] public ProceduralLink outputData;
		public int materialID;
		/// <summary>
		/// One array of (offset, size) box pairs per case index 0 to 15; each pair becomes a bound
		/// placed relative to the middle piece's position.
		/// </summary>
		[SerializeField] private (Vector3,Vector3)[][] colliderDict;


		/// <summary>
		/// Creates 16 empty arrays only when the field is null, so boxes already assigned survive;
		/// with empty arrays no bounds are produced.
		/// </summary>
		void initColliderDict() {
			if (colliderDict == null) {
				colliderDict = new (Vector3, Vector3)[16][];
				for (int i = 0; i < 16; i++) {
					colliderDict[i] = new (Vector3, Vector3)[0];
				}
			}
		}

		
		public override void ProcessData() {
			base.ProcessData();
			InstanceData _inputData = GetInputValue<InstanceData>("inputData");
			if (_inputData == null) return;
			bool balcony = (graph as ProceduralGraph).Porperty.GetPorpertyValue("balcony", false);
			initColliderDict();
			// Bounds are cleared before the empty-input return, so an empty batch leaves no
			// colliders from an earlier run.
			data.bounds.Clear();
			if (_inputData.InstanceObjects.Count == 0) return;

			materialID = GetInputValue<int>("materialID", materialID);
			// The whole batch is scaled by the largest style id that is registered; ids missing
			// from styleDic are ignored here and skipped in the loop below. A batch in which none of
			// the ids is registered produces nothing.
			var registered = _inputData.InstanceObjects.Where(io => ProjectSchoolNs.WorldNs.BuildingSubModule.styleDic.ContainsKey((int)io.CustomData.x));
			if (!registered.Any()) return;
			// Example: if the registered ids in the batch are 3 and 7, style 7's size and offset
			// place every object, while each object still takes its tiles from its own style.
			var maxStyleId = (int)registered.Max(io => io.CustomData.x);
			var styleData = ProjectSchoolNs.WorldNs.BuildingSubModule.GetBuildingStyleById(maxStyleId);
			Vector3 size;
			Vector3 offset;
			if (balcony) {
				size = Vector3.one;
				offset = new(0.5f, 0, 0.5f);
			} else {
				size = new Vector3(styleData.size, 1, styleData.size);
				offset = styleData.offset;
			}

			HashSet<Vector3> posSet = new();
			foreach (var io in _inputData.InstanceObjects) {
				posSet.Add(io.PosCfg);
			}
			// Height is stretched by 2.5 after the offset is added, so grid level 2 ends at y = 5
			// when offset.y is 0; CustomData, GeoCfg.z and materialID are the same for every
			// piece.
			GPUInstancingObject CreateObject(Vector3 pos) {
				var newObj = new GPUInstancingObject {
					PosCfg = pos
				};
				newObj.PosCfg.w = 1;
				newObj.PosCfg.y *= 2.5f;
				newObj.rotCfg = new Vector4(0, 0, 0);
				newObj.CustomData = new Vector4(0, 0, 1f, 0);
				newObj.CustomData2 = new Vector4(0, 0, 0, 0);
				newObj.offsetTransform = Matrix4x4.Scale(Vector3.one);
				newObj.GeoCfg.z = 17f;
				newObj.GeoCfg.w = 0;
				newObj.materialID = materialID;
				return newObj;
			}
			
			for (int index = 0; index < _inputData.InstanceObjects.Count; index++) {
				var curdata = _inputData.InstanceObjects[index];
				int curDataId = (int)curdata.CustomData.x;
				if (ProjectSchoolNs.WorldNs.BuildingSubModule.styleDic.ContainsKey(curDataId)) {
					var styleSetting = ProjectSchoolNs.WorldNs.BuildingSubModule.GetBuildingStyleById(curDataId);
					int latis = (int)curdata.CustomData.y;
					var worldPosition = (Vector3)curdata.PosCfg;
					var pos = Helpers.mulVector3(worldPosition, size) +offset;

					var newObj = CreateObject(pos);
					// With balcony set nothing inside this block runs, so in that mode the loop
					// adds no instances and no bounds.
					if (!balcony) {
						var middleTiled = styleSetting.middleTiled;
						var GroundTiled = styleSetting.GroundTiled;
						var topTiled = styleSetting.topTiled;
						// A negative ControlID marks a case with no middle piece; the same test
						// gates the ground and top pieces below.
						if (middleTiled != null && middleTiled[latis].part.ControlID >= 0) {
							newObj.GeoCfg.x = middleTiled[latis].part.GeoRange.x;
							newObj.GeoCfg.y = middleTiled[latis].part.GeoRange.y;
							newObj.ControlID = middleTiled[latis].part.ControlID;
							data.InstanceObjects.Add(newObj);


							// Bounds are added only for styles of size 1 and only when a middle
							// piece was emitted.
							if (styleSetting.size == 1) {
								foreach (var item in colliderDict[latis]) {
									var offset_pos = item.Item1;
									var boundSize = item.Item2;
									data.bounds.Add(((Vector3)newObj.PosCfg + offset_pos, boundSize));
								}
							}
						}

						// newObj is still the middle piece here, so the ground piece is added only
						// when the stretched height is exactly 0.
						if (newObj.PosCfg.y == 0 && GroundTiled != null && GroundTiled[latis].part.ControlID >= 0) {
							newObj = CreateObject(pos);
							newObj.GeoCfg.x = GroundTiled[latis].part.GeoRange.x;
							newObj.GeoCfg.y = GroundTiled[latis].part.GeoRange.y;
							newObj.ControlID = GroundTiled[latis].part.ControlID;
							data.InstanceObjects.Add(newObj);
						}

						if (topTiled != null && topTiled[latis].part.ControlID >= 0) {
							newObj = CreateObject(pos);
							// The top piece sits one level, 2.5 units, above the middle piece.
							newObj.PosCfg +=new Vector4(0, 1, 0, 0) * 2.5f;
							newObj.GeoCfg.x = topTiled[latis].part.GeoRange.x;
							newObj.GeoCfg.y = topTiled[latis].part.GeoRange.y;
							newObj.ControlID = topTiled[latis].part.ControlID;
							data.InstanceObjects.Add(newObj);
						}
					}
				}
			}
		}

		protected override object OnGetValue(NodePort port) {
			if (port.fieldName == "outputData") {
				this.ProcessData();
				return data;
			} else {
				return null;
			}
		}
	}
}
