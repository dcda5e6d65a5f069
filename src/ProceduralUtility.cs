/*
 * Holds procedural-building helpers. MeshSet picks a mesh by a weighted random choice.
 * GetMarchingSquareTiled turns a list of occupied cells into marching-squares tiles, each carrying
 * a four-bit mask of which of its corners are occupied.
 */
using ProjectSchoolNs;
using System.Collections.Generic;
using UnityEngine;
using CydaLin;

public static class ProceduralUtility {
    public class MeshSet {
        public struct MeshSetElement {
            public Mesh mesh;
        }

        public List<(float, MeshSetElement)> SetList;

        public Mesh GetMesh() {
            // ProbabilityTool chooses the index from the float weight paired with each entry.
            int i = ProbabilityTool.ProbabilityRandom(SetList);
            return SetList[i].Item2.mesh;
        }
    }

    public struct MSTiled {
        public Vector3Int pos;
        public sbyte State;
    }

    public static List<MSTiled> GetMarchingSquareTiled(List<Vector3Int> occupy) {
        List<Vector4> tmp = new();
        List<MSTiled> outp = new();
        foreach(var o in occupy) {
            // x and z take only -1 and 0, so each occupied cell produces the four tiles that have
            // it as a corner.
            for(int x = -1; x < 1; x++) {
                for(int z = -1; z < 1; z++) {
                    var newP = o + new Vector3Int(x, 0, z);
                    // Neighbouring cells share tiles, so already-seen positions are skipped. The
                    // list search is linear, so the cost grows quadratically with the number of
                    // cells.
                    if(!tmp.Contains(new Vector4(newP.x, newP.y, newP.z))) { //确保不重复
                        outp.Add(new() {
                            pos = o + new Vector3Int(x, 0, z),
                            State = Check(occupy, o + new Vector3Int(x, 0, z))
                        });
                        tmp.Add(new Vector4(newP.x, newP.y, newP.z));
                    }
                }
            }
        }
        return outp;
    }

    private static sbyte Check(List<Vector3Int> CurOccupy, Vector3Int pos) {
        sbyte outp = 0;
        // Bit 0 is the tile's own cell, bit 1 is +x, bit 2 is +z and bit 3 is +x+z. Example: with
        // only (0,0,0) occupied, tile (-1,0,-1) gets only bit 3 and tile (0,0,0) gets only bit 0.
        if(CurOccupy.Contains(pos + new Vector3Int(0, 0, 0))) { outp = outp.SetBit1(0); }
        if(CurOccupy.Contains(pos + new Vector3Int(1, 0, 0))) { outp = outp.SetBit1(1); }
        if(CurOccupy.Contains(pos + new Vector3Int(0, 0, 1))) { outp = outp.SetBit1(2); }
        if(CurOccupy.Contains(pos + new Vector3Int(1, 0, 1))) { outp = outp.SetBit1(3); }

        return outp;
    }
}
