/*
 * A UI graphic that builds its own mesh from public shape parameters instead of drawing a sprite.
 * OnPopulateMesh clears the vertex buffer and, depending on the chosen shape, calls the XUGL
 * helpers. The shapes are a circle or bordered ring, a triangle, a rectangle, a rounded rectangle
 * with an optional border, a given mesh, or a doughnut arc. The rect transform supplies the center
 * and size for rect-based shapes. Triangle points and the mesh matrix are passed on as they stand.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using XUGL;


namespace ProjectSchoolNs {
	public class UI_Shape : MaskableGraphic {


		public enum Shape
        {
			Cricle,
			Triangle,
			Rectangle,
			RoundRectangle,
			Mesh,//通过传入MeshData绘制
			Doughnut
        }


		//通用
		public Shape shape = Shape.Cricle;
		public float radius;//半径
		public float BorderWidth;//边界宽度
		public Color BorderColor;
		public float smoothness;

		//三角形
		public Vector3 p1;//三角形定点1
		public Vector3 p2;//三角形定点2
		public Vector3 p3;//三角形定点3

		//矩形
		public Vector2 RectangleSize;//矩形尺寸
		public float rotate;//矩形旋转
		public Vector4 cornerRadius;//圆角矩形四个角的半径
		public bool isYAxis;//沿着Y轴方向倒角
		public bool outLine;//是否只绘制外边框
		public bool interactiveable;//是否具有交互性

		//Mesh
		//矩阵
		public Matrix4x4 matrix =Matrix4x4.TRS(Vector3.zero, quaternion.identity, Vector3.one);
		public Mesh mesh;

		//圆环
		public float inRadius;//内半径
		public float outRadius;//外半径
		public float fromAngle;//起始角度
		public float toAngle;//终止角度




		/// <summary>
		/// A new four-element array is built on each read, in the x, y, z, w order of cornerRadius.
		/// </summary>
		float[] corner => new float[] { cornerRadius.x, cornerRadius.y, cornerRadius.z, cornerRadius.w };//圆角矩形四个角的半径

		/// <summary>
		/// 复原单位矩阵
		/// </summary>
		void SetDefualtMatrix()
        {
			matrix = Matrix4x4.TRS(Vector3.zero, quaternion.identity, Vector3.one);
		}



		protected override void OnPopulateMesh(VertexHelper vh)
        {
			// Clearing first keeps vertices from an earlier rebuild out of the new mesh.
			vh.Clear();
            //绘图代码

            switch (shape)
            {
				// An unrecognized shape leaves the cleared buffer empty, so nothing is drawn.
				default:
					break;

				case Shape.Cricle://(1)圆
					// A positive border switches to a doughnut call spanning radius to radius +
					// BorderWidth, e.g. 10 to 12. BorderColor is passed first and the fill color
					// second.
					if (BorderWidth <= 0)
						UGL.DrawCricle(vh, rectTransform.rect.center, radius, color, color, smoothness);//UI扩展绘制
					else
						UGL.DrawDoughnut(vh, rectTransform.rect.center, radius, radius + BorderWidth, BorderColor, color, smoothness);//绘制外对象
            
					break;

				case Shape.Triangle://(2)三角形
					UGL.DrawTriangle(vh, p1, p2, p3, color);
					break;

				case Shape.Rectangle://(3)矩形
					// The rect's half-width and half-height are passed, measured from its center.
					UGL.DrawRectangle(vh, rectTransform.rect.center, rectTransform.rect.width / 2, rectTransform.rect.height / 2, color);
					break;

				case Shape.Mesh:
					UGL.DrawMesh(vh, matrix, mesh, color);//(4)绘制Mesh
					break;

				case Shape.RoundRectangle://(5)圆角矩形

					UGL.DrawRoundRectangle(vh, rectTransform.rect.center, rectTransform.rect.width, rectTransform.rect.height, color, color, rotate, corner, isYAxis, smoothness);//绘制矩形
					if (BorderWidth > 0)
						UGL.DrawBorder(vh, rectTransform.rect.center, rectTransform.rect.width, rectTransform.rect.height, BorderWidth, BorderColor, rotate, corner, true, smoothness);//绘制外边框

					break;

				case Shape.Doughnut://圆环
					// The doughnut uses its own inRadius and outRadius and ignores radius and the
					// border settings. Color.clear is passed as the second color.
					UGL.DrawDoughnut(vh, rectTransform.rect.center, inRadius, outRadius, color, Color.clear, fromAngle, toAngle, smoothness);
					break;

			}

		}

		
    }
}
