/*
 * Converts a texture into points. Every pixel whose red channel exceeds threshold becomes a point
 * at offset plus its pixel coordinates times scale on x and z. Every point faces dir.
 */
using System.Linq;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

namespace ActorFinder
{
    public class TextureLayout : ActorLayout
    {
        public Texture2D texture;
        public float threshold;
        public float scale;
        public float dir;
        public Vector3 offset;
        public List<Vector4> pointData = new List<Vector4>();
        public override Vector4 GetlocalPoint(int id)
        {
            if (pointData == null || pointData.Count == 0)
            {
                return Vector4.zero;
            }
            if (id < pointData.Count - 1)
            {
                return pointData[id];
            }
            else
            {
                return pointData.Last();
            }
        }

        public void ReadFromTexture()
        {
            // A new list replaces the old one, so points from earlier reads are discarded.
            pointData = new List<Vector4>();
            // Points are ordered column by column, x outer and y inner, and GetPixel needs a
            // readable texture. Example: with scale 0.5 and zero offset, a bright pixel at (4,2)
            // gives (2, 0, 1, dir).
            for (int i = 0; i < texture.width; i++)
            {
                for (int j = 0; j < texture.height; j++)
                {
                    if (texture.GetPixel(i, j).r > threshold)
                    {
                        pointData.Add(new Vector4(offset.x + i * scale, offset.y, offset.z + j * scale, dir));
                    }
                }
            }
        }
    }
}
