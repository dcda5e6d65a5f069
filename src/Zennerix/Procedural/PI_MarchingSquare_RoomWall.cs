/*
 * Places room wall pieces from marching-square case records. Every input object picks its middle
 * piece from middleTiled by the case index in CustomData.y. Its position is the grid position
 * scaled by 1/Scale and shifted by offset on x and z. A texture offset per object comes from the
 * running MapModule's wall data, with the textureOffset input taking priority when connected. A
 * shortened extra copy is emitted above the piece when the graph has more than one floor or
 * third-person mode is on, and collider boxes from colliderDict are added to data.bounds.
 */
using System.Collections.Generic;
using ProjectSchoolNs.GPUInstanceNs;
using UnityEngine;
using XNode;

namespace Zennerix.Procedural {
	[Node.NodeWidth(600)]
	public class PI_MarchingSquare_RoomWall : ProceduralInstanceNodeBase {
		[Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public ProceduralLink inputData;
		public GEOPartSelecter[] middleTiled;

		[Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)] public ProceduralLink outputData;
		public int Scale = 1;
		public float offset;
		public int materialID;
		List<Vector3Int> ScaledGridPointList = new List<Vector3Int>();
		public (Transform, GeoGroupConfig) PartConfig;
		/// <summary>
		/// Kept between objects and between runs: when GetWall returns null, the previous object's
		/// value is reused.
		/// </summary>
		public int textureOffset;

		[SerializeField] private (Vector3,Vector3)[][] colliderDict;

		/// <summary>
		/// Fills 16 empty box arrays only if the field is null, leaving any assigned boxes in
		/// place.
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
			materialID = GetInputValue<int>("materialID", materialID);
			initColliderDict();
			data.bounds.Clear();
			ScaledGridPointList.Clear();
			// Scale = 2 gives a factor of 0.5 per axis, halving the grid spacing; Scale = 1 keeps
			// grid units.
			var worldOffset = 1.0f / Scale * Vector3.one;

			var worldOffset2 = new Vector3(1, 0, 1) * offset;
			for (int index = 0; index < _inputData.InstanceObjects.Count; index++) {
				var curdata = _inputData.InstanceObjects[index];
				var curDataId = (int)curdata.CustomData.x;
				int latis = (int)curdata.CustomData.y;
				if(FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance != null) {
					var wal = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.WallSubModule.GetWall(curDataId);
					if (wal != null)
						textureOffset = wal.textureOffset;
				}
				else {
					var wallConfig = FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance?.WallSubModule.Config.WallDataTable;
					if (wallConfig != null) {
						if (curDataId >= wallConfig.wallList.Count) continue;
						textureOffset = wallConfig.wallList[curDataId].textureOffset;
					}
				}
				// A negative ControlID means this case has no piece, so neither the wall nor its
				// bounds are produced.
				if (middleTiled[latis].part.ControlID >= 0) {
					
					// Falls back to the value just looked up when nothing is connected to this
					// input.
					textureOffset = GetInputValue<int>("textureOffset", textureOffset);
					GPUInstancingObject newobj = new GPUInstancingObject();
					newobj.PosCfg = (Helpers.mulVector3((Vector3)curdata.PosCfg, worldOffset) + worldOffset2);
					newobj.PosCfg.w = 1;
					// With Scale 1 and grid y 1 the base piece ends at height 2.5, since offset
					// adds nothing on y.
					newobj.PosCfg.y *= 2.5f;
					newobj.rotCfg = new Vector4(0, 0, 0);
					newobj.CustomData = new Vector4(0, 0, 1f, textureOffset);
					newobj.CustomData2 = new Vector4(0, 0, 0, 0);
					newobj.offsetTransform = Matrix4x4.Scale(Vector3.one);
					newobj.GeoCfg.z = 17f;
					newobj.GeoCfg.w = 0;
					newobj.materialID = materialID;
					newobj.GeoCfg.x = middleTiled[latis].part.GeoRange.x;
					newobj.GeoCfg.y = middleTiled[latis].part.GeoRange.y;
					newobj.ControlID = middleTiled[latis].part.ControlID;
					data.InstanceObjects.Add(newobj);
					if(CurGraph.Porperty.GetPorpertyValue<int>("FloorCount",1) > 1 || FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.WallSubModule.ThridPersionMode) {
						newobj = new GPUInstancingObject();
						newobj.PosCfg = (Helpers.mulVector3((Vector3)curdata.PosCfg, worldOffset) + worldOffset2);
						newobj.PosCfg.w = 1;
						newobj.PosCfg.y *= 2.5f;
						// The copy starts 1.75 above the base height and is squashed to 0.42 on y
						// by offsetTransform; with grid y 1 and Scale 1 it sits at 4.25.
						newobj.PosCfg.y += 1.75f;
						newobj.rotCfg = new Vector4(0, 0, 0);
						newobj.CustomData = new Vector4(0, 0, 1f, textureOffset);
						newobj.CustomData2 = new Vector4(0, 0, 0, 0);
						newobj.offsetTransform = Matrix4x4.Scale(new Vector3(1, 0.42f, 1));
						newobj.GeoCfg.z = 17f;
						newobj.GeoCfg.w = 0;
						newobj.materialID = materialID;
						newobj.GeoCfg.x = middleTiled[latis].part.GeoRange.x;
						newobj.GeoCfg.y = middleTiled[latis].part.GeoRange.y;
						newobj.ControlID = middleTiled[latis].part.ControlID;
						data.InstanceObjects.Add(newobj);
					}
					// newobj is the upper copy when one was made, so the boxes are placed relative
					// to it rather than to the base piece.
					foreach (var item in colliderDict[latis]) {
						var offset_pos = item.Item1;
						var size = item.Item2;
						data.bounds.Add(((Vector3)newobj.PosCfg + offset_pos,size));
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

		public override void DrawPreview(Transform transform) {
		}
	}
}
