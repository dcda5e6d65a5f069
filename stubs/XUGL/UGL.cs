// Stand-in for XUGL (the UI drawing helpers of XCharts): shapes are added as triangles to the VertexHelper; rounded corners are drawn square.
using UnityEngine;
using UnityEngine.UI;

namespace XUGL
{
    public static class UGL
    {
        static void Tri(VertexHelper vh, Vector3 a, Vector3 b, Vector3 c, Color32 ca, Color32 cb, Color32 cc)
        {
            int i = vh.currentVertCount;
            vh.AddVert(a, ca, Vector4.zero);
            vh.AddVert(b, cb, Vector4.zero);
            vh.AddVert(c, cc, Vector4.zero);
            vh.AddTriangle(i, i + 1, i + 2);
        }

        static void Quad(VertexHelper vh, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 color)
        {
            Tri(vh, a, b, c, color, color, color);
            Tri(vh, a, c, d, color, color, color);
        }

        static int Segments(float radius, float degrees, float smoothness) => Mathf.Clamp(Mathf.CeilToInt(Mathf.Abs(degrees) * Mathf.Deg2Rad * radius / Mathf.Max(smoothness, 0.5f)), 3, 360);

        static Vector3 OnCircle(Vector3 c, float r, float degree)
        {
            float a = degree * Mathf.Deg2Rad;
            return c + new Vector3(Mathf.Sin(a) * r, Mathf.Cos(a) * r, 0f);
        }

        public static void DrawLine(VertexHelper vh, Vector3 startPoint, Vector3 endPoint, float width, Color32 color)
        {
            var dir = (endPoint - startPoint).normalized;
            var side = new Vector3(-dir.y, dir.x, 0f) * (width * 0.5f);
            Quad(vh, startPoint - side, startPoint + side, endPoint + side, endPoint - side, color);
        }

        // Dashes of three line widths with gaps of two.
        public static void DrawDotLine(VertexHelper vh, Vector3 startPoint, Vector3 endPoint, float width, Color32 color)
        {
            float length = Vector3.Distance(startPoint, endPoint), dash = Mathf.Max(width * 3f, 1f), gap = Mathf.Max(width * 2f, 1f);
            if (length <= 0f) return;
            var dir = (endPoint - startPoint) / length;
            for (float d = 0f; d < length; d += dash + gap) DrawLine(vh, startPoint + dir * d, startPoint + dir * Mathf.Min(d + dash, length), width, color);
        }

        public static void DrawTriangle(VertexHelper vh, Vector3 p1, Vector3 p2, Vector3 p3, Color32 color) => Tri(vh, p1, p2, p3, color, color, color);

        public static void DrawRectangle(VertexHelper vh, Vector3 center, float xRadius, float yRadius, Color32 color)
        {
            Quad(vh, center + new Vector3(-xRadius, -yRadius), center + new Vector3(-xRadius, yRadius), center + new Vector3(xRadius, yRadius), center + new Vector3(xRadius, -yRadius), color);
        }

        /// <summary>
        /// This stub ignores toColor, isYAxis and smoothness, so the fill is always one flat color.
        /// XUGL's own DrawRoundRectangle blends from color to toColor along the axis that isYAxis
        /// picks.
        /// </summary>
        public static void DrawRoundRectangle(VertexHelper vh, Vector3 center, float rectWidth, float rectHeight, Color32 color, Color32 toColor, float rotate, float[] cornerRadius, bool isYAxis, float smoothness)
        {
            var m = Matrix4x4.TRS(center, Quaternion.Euler(0f, 0f, rotate), Vector3.one);
            float x = rectWidth / 2, y = rectHeight / 2;
            Quad(vh, m.MultiplyPoint(new Vector3(-x, -y)), m.MultiplyPoint(new Vector3(-x, y)), m.MultiplyPoint(new Vector3(x, y)), m.MultiplyPoint(new Vector3(x, -y)), color);
        }

        public static void DrawBorder(VertexHelper vh, Vector3 center, float rectWidth, float rectHeight, float borderWidth, Color32 color, float rotate, float[] cornerRadius, bool horizontal, float smoothness)
        {
            var m = Matrix4x4.TRS(center, Quaternion.Euler(0f, 0f, rotate), Vector3.one);
            float x = rectWidth / 2, y = rectHeight / 2, b = borderWidth;
            void Side(float x0, float y0, float x1, float y1) => Quad(vh, m.MultiplyPoint(new Vector3(x0, y0)), m.MultiplyPoint(new Vector3(x0, y1)), m.MultiplyPoint(new Vector3(x1, y1)), m.MultiplyPoint(new Vector3(x1, y0)), color);
            Side(-x - b, y, x + b, y + b);
            Side(-x - b, -y - b, x + b, -y);
            Side(-x - b, -y, -x, y);
            Side(x, -y, x + b, y);
        }

        public static void DrawCricle(VertexHelper vh, Vector3 center, float radius, Color32 color, Color32 toColor, float smoothness)
        {
            int n = Segments(radius, 360f, smoothness);
            for (int i = 0; i < n; i++) Tri(vh, center, OnCircle(center, radius, 360f * i / n), OnCircle(center, radius, 360f * (i + 1) / n), color, toColor, toColor);
        }

        public static void DrawDoughnut(VertexHelper vh, Vector3 center, float insideRadius, float outsideRadius, Color32 color, Color32 emptyColor, float smoothness = 2f)
        {
            DrawDoughnut(vh, center, insideRadius, outsideRadius, color, emptyColor, 0f, 360f, smoothness);
        }

        // A ring from startDegree to toDegree (clockwise from the top); the inside is left empty.
        public static void DrawDoughnut(VertexHelper vh, Vector3 center, float insideRadius, float outsideRadius, Color32 color, Color32 emptyColor, float startDegree, float toDegree, float smoothness = 2f, float floatAlphaToIntAlpha = 0f)
        {
            float span = toDegree - startDegree;
            int n = Segments(outsideRadius, span, smoothness);
            for (int i = 0; i < n; i++)
            {
                float d0 = startDegree + span * i / n, d1 = startDegree + span * (i + 1) / n;
                Quad(vh, OnCircle(center, insideRadius, d0), OnCircle(center, outsideRadius, d0), OnCircle(center, outsideRadius, d1), OnCircle(center, insideRadius, d1), color);
            }
        }

        // A cubic Bezier from sp to ep with control points cp1 and cp2, drawn as line pieces.
        public static void DrawCurves(VertexHelper vh, Vector3 sp, Vector3 ep, Vector3 cp1, Vector3 cp2, float lineWidth, Color32 lineColor, float smoothness)
        {
            int n = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(sp, ep) / Mathf.Max(smoothness, 0.5f)), 2, 200);
            var prev = sp;
            for (int i = 1; i <= n; i++)
            {
                float t = i / (float)n, u = 1f - t;
                var p = u * u * u * sp + 3f * u * u * t * cp1 + 3f * u * t * t * cp2 + t * t * t * ep;
                DrawLine(vh, prev, p, lineWidth, lineColor);
                prev = p;
            }
        }

        public static void DrawMesh(VertexHelper vh, Matrix4x4 matrix, Mesh mesh, Color32 color)
        {
            if (!mesh) return;
            var v = mesh.vertices;
            var t = mesh.triangles;
            for (int i = 0; i + 2 < t.Length; i += 3) Tri(vh, matrix.MultiplyPoint(v[t[i]]), matrix.MultiplyPoint(v[t[i + 1]]), matrix.MultiplyPoint(v[t[i + 2]]), color, color, color);
        }
    }
}
