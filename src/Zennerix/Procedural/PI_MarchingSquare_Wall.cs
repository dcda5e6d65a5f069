/*
 * Builds the 16-entry ground, middle and top piece tables from a model hierarchy in PartConfig. It
 * then emits wall instances for input records whose CustomData.x equals styleId. For each match,
 * the case index in CustomData.y selects the pieces, optionally remapped with a rotation in
 * simplified mode. The pieces are a middle piece, a ground piece for records at height zero and a
 * top piece one level up. Positions are scaled on x and z by Scale, shifted by Offset and
 * stretched by 2.5 in height.
 */
using System.Collections.Generic;
using ProjectSchoolNs.GPUInstanceNs;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace Zennerix.Procedural {
	[Node.NodeWidth(300)]
	public class PI_MarchingSquare_Wall : ProceduralInstanceNodeBase {

		[Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public ProceduralLink inputData;
		/// <summary>
		/// Each table holds one entry per case index 0 to 15, filled by GenConfig or
		/// GenConfigSingle.
		/// </summary>
		public GEOPartSelecter[] topTiled;
		public GEOPartSelecter[] middleTiled;

		public GEOPartSelecter[] GroundTiled;

		[Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)] public ProceduralLink outputData;
		public float Scale = 1;
		public Vector3 Offset = new Vector3(0.5f, 0, 0.5f);
		public int materialID;
		List<Vector3Int> ScaledGridPointList = new List<Vector3Int>();

		public (Transform, GeoGroupConfig) PartConfig;

		[Tooltip("使用简化的模型配置")] public bool simplified = false;
		[FormerlySerializedAs("id")]
		public int styleId;

		/// <summary>
		/// Children whose names contain Ground, Middle or Top fill the matching table; a later
		/// matching child replaces an earlier one, and a name containing several of these words
		/// fills several tables.
		/// </summary>
		public void GenConfig() {
			if (PartConfig.Item1 == null || PartConfig.Item2 == null) {
				return;
			}
			for (int i = 0; i < PartConfig.Item1.childCount; i++) {
				if (PartConfig.Item1.GetChild(i).name.Contains("Ground")) {
					GroundTiled = GenPart(PartConfig.Item1.GetChild(i));
				}
				
				if(PartConfig.Item1.GetChild(i).name.Contains("Middle")) {
					middleTiled = GenPart(PartConfig.Item1.GetChild(i));
				}

				if(PartConfig.Item1.GetChild(i).name.Contains("Top")) {
					topTiled = GenPart(PartConfig.Item1.GetChild(i));
				}
			}
		}
		/// <summary>
		/// Reads the direct children of PartConfig.Item1 as the middle table and leaves ground and
		/// top as they are; with no children nothing is assigned.
		/// </summary>
		public void GenConfigSingle() {
			if (PartConfig.Item1 == null || PartConfig.Item2 == null) {
				return;
			}
			for (int i = 0; i < PartConfig.Item1.childCount; i++) {
				middleTiled = GenPart(PartConfig.Item1);
			}
		}

		/// <summary>
		/// Only the first 16 children are read, and the text after the last underscore is the case
		/// index, so a child named Wall_Middle_5 fills slot 5. Names without an underscore,
		/// non-numeric endings and indexes outside 0 to 15 are skipped, and untouched slots keep
		/// their default.
		/// </summary>
		GEOPartSelecter[] GenPart(Transform getChild) {
			var partConfigArray = new GEOPartSelecter[16];
			for (int j = 0; j < Mathf.Min(getChild.childCount, 16); j++) {
				var child = getChild.GetChild(j);
				var split = child.name.Split("_");

				if (split.Length > 1) {
					var latisId = -1;
					if (!int.TryParse(split[split.Length - 1], out latisId)) {
						Debug.Log(getChild.name + " 无效" + split[split.Length - 1]);
						latisId = -1;
					}
					if (latisId >= 0 && latisId < partConfigArray.Length) {
						var partConfigLine = new GEOPartSelecter();
						partConfigLine.config = PartConfig.Item2;
						partConfigLine.Start = child.name;
						partConfigLine.version = -1;
						partConfigArray[latisId] = partConfigLine;
					}
				}
			}
			return partConfigArray;
		}

		public override void ProcessData() {
			base.ProcessData();
			InstanceData _inputData = GetInputValue<InstanceData>("inputData");
			if (_inputData == null) return;
			ScaledGridPointList.Clear();
			var worldScale = new Vector3(Scale, 1, Scale);
			var worldOffset = Offset;
			for (int index = 0; index < _inputData.InstanceObjects.Count; index++) {
				var curdata = _inputData.InstanceObjects[index];
				// Declared inside the loop so it captures the current curdata; Offset is added
				// before the 2.5 height stretch, so Offset.y is stretched too.
				GPUInstancingObject CreateObject() {
					var newobj = new GPUInstancingObject {
						PosCfg = Helpers.mulVector3((Vector3)curdata.PosCfg, worldScale) + worldOffset
					};
					newobj.PosCfg.w = 1;
					newobj.PosCfg.y *= 2.5f;
					newobj.rotCfg = new Vector4(0, 0, 0);
					newobj.CustomData = new Vector4(0, 0, 1f, 0);
					newobj.CustomData2 = new Vector4(0, 0, 0, 0);
					newobj.offsetTransform = Matrix4x4.Scale(Vector3.one);
					newobj.GeoCfg.z = 17f;
					newobj.GeoCfg.w = 0;
					newobj.materialID = materialID;
					return newobj;
				}
				int curDataId = (int)curdata.CustomData.x;
				int latis = (int)curdata.CustomData.y;
				// Records of any other style produce nothing in this node.
				if (curDataId == styleId) {
					var newobj = CreateObject();
					float rotationOffset = 0;
					// The simplified mode folds the 16 cases into fewer base models plus a Y
					// rotation taken from mapping. The middle, ground and top pieces all get the
					// same rotation for the remapped case.
					if (simplified) {
						var id = latis;
						// Case values outside 0 to 15 are not remapped and keep a rotation of 0.
						if(id >= 0 && id < 16) {
							latis = mapping[id].state;
							rotationOffset = mapping[id].rotation;
						}
					}
					if(middleTiled != null && middleTiled[latis].part.ControlID >= 0) {
						newobj.GeoCfg.x = middleTiled[latis].part.GeoRange.x;
						newobj.GeoCfg.y = middleTiled[latis].part.GeoRange.y;
						newobj.ControlID = middleTiled[latis].part.ControlID;
						newobj.rotCfg = new Vector4(0, rotationOffset, 0);
						data.InstanceObjects.Add(newobj);
					}
					// newobj is still the middle piece even when it was not added, so this holds
					// only when the stretched height is exactly 0, for example grid y 0 with the
					// default Offset.
					if (newobj.PosCfg.y == 0 && GroundTiled != null && GroundTiled[latis].part.ControlID >= 0) {
						newobj = CreateObject();
						newobj.GeoCfg.x = GroundTiled[latis].part.GeoRange.x;
						newobj.GeoCfg.y = GroundTiled[latis].part.GeoRange.y;
						newobj.ControlID = GroundTiled[latis].part.ControlID;
						newobj.rotCfg = new Vector4(0, rotationOffset, 0);
						data.InstanceObjects.Add(newobj);
					}

					if (topTiled != null && topTiled[latis].part.ControlID >= 0) {
						newobj = CreateObject();
						// Raised by 2.5, one full level above the middle piece.
						newobj.PosCfg += new Vector4(0, 1, 0, 0) * 2.5f;
						newobj.GeoCfg.x = topTiled[latis].part.GeoRange.x;
						newobj.GeoCfg.y = topTiled[latis].part.GeoRange.y;
						newobj.ControlID = topTiled[latis].part.ControlID;
						newobj.rotCfg = new Vector4(0, rotationOffset, 0);
						data.InstanceObjects.Add(newobj);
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
