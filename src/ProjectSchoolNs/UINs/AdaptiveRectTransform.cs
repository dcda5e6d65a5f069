/*
 * Positions a popup RectTransform next to a target rect on screen and points an optional arrow at
 * the target. SetTarget overloads record the target, either a RectTransform or a small rect around
 * a point, plus a list of candidate directions; in play mode they then enable and run Update at
 * once. Update builds an inner rect (the target plus insideBorder) and an outer rect (the inner
 * rect plus the popup's size on every side), then clips both to the screen inset by outsideBorder.
 * TryPlaceDir then picks the first direction whose rect avoids the target, falling back to the
 * first direction with no overlap test. The popup's world position is set to that rect's center
 * and UpdateArrow aims the arrow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
	[ExecuteInEditMode]
	public class AdaptiveRectTransform : UIBehaviour
	{
		/// <summary>
		/// Candidate directions in the order they are tried; Update does nothing while this is null
		/// or empty, and SetTarget overloads replace it.
		/// </summary>
		[SerializeField] private List<Dir> checkList;
		/// <summary>
		/// The rect that gets moved; Update falls back to this component's own RectTransform when
		/// it is unset.
		/// </summary>
		[SerializeField] private RectTransform processRectTransform;
		[SerializeField] private RectTransform arrowRectTransform;
		/// <summary>
		/// Gap kept around the target on each side, multiplied by the canvas scale before use.
		/// </summary>
		[SerializeField] private Vector2 insideBorder = new Vector2(10, 10);
		/// <summary>
		/// Margin kept from every screen edge, also multiplied by the canvas scale.
		/// </summary>
		[SerializeField] private Vector2 outsideBorder = new Vector2(10, 10);
		private RectTransform targetRectTransform;
		private Rect targetRect;
		private Rect processRect;
		/// <summary>
		/// Stays false until a SetTarget overload runs in play mode, so Update is idle in edit mode
		/// and before any target is set.
		/// </summary>
		private bool enableUpdate = false;
		private Rect insideRect;
		private Rect outsideRect;
		private Vector2 processSize;

		public enum Dir
		{
			Left,
			Right,
			Top,
			Down,
			LeftTop,
			RightTop,
			LeftDown,
			RightDown,
		}

		public enum CheckMode
		{
			All = 0,
			Horizontal,
			HorizontalTopDown,
			Veritcal,
			VeritcalTopDown,
			All_Best
		}

		/// <summary>
		/// Direction lists per mode, in trial order; All_Best tries the lower right first and the
		/// top last.
		/// </summary>
		private static Dictionary<CheckMode, List<Dir>> checkLists = new Dictionary<CheckMode, List<Dir>>() {
		{CheckMode.Horizontal            , new List<Dir>() { Dir.Left, Dir.Right }},
		{CheckMode.HorizontalTopDown     , new List<Dir>() { Dir.Left, Dir.Right, Dir.LeftDown, Dir.LeftTop, Dir.RightDown, Dir.RightTop }},
		{CheckMode.Veritcal              , new List<Dir>() { Dir.Down, Dir.Top }},
		{CheckMode.VeritcalTopDown       , new List<Dir>() { Dir.Down, Dir.Top, Dir.LeftDown, Dir.LeftTop, Dir.RightDown, Dir.RightTop }},
		{CheckMode.All                   , new List<Dir>() { Dir.Left, Dir.Right,Dir.Down,Dir.Top, Dir.LeftDown, Dir.LeftTop, Dir.RightDown, Dir.RightTop }},
		{CheckMode.All_Best              , new List<Dir>() {Dir.RightDown,Dir.Down,Dir.LeftDown,Dir.Left,Dir.Right,Dir.RightTop,Dir.LeftTop,Dir.Top} },
	};

		/// <summary>
		/// Grid directions used to rank candidates by angle; the diagonals are not normalized,
		/// which Vector2.Angle ignores.
		/// </summary>
		private static Dictionary<Dir, Vector2> dirVector2Dict = new Dictionary<Dir, Vector2>() {
		{ Dir.Left      , new Vector2(-1,  0) },
		{ Dir.Right     , new Vector2( 1,  0) },
		{ Dir.Down      , new Vector2( 0, -1) },
		{ Dir.Top       , new Vector2( 0,  1) },
		{ Dir.LeftDown  , new Vector2(-1, -1) },
		{ Dir.LeftTop   , new Vector2(-1,  1) },
		{ Dir.RightDown , new Vector2( 1, -1) },
		{ Dir.RightTop  , new Vector2( 1,  1) },
	};

		void Update()
		{
			if (!enableUpdate)
			{
				return;
			}

			if (checkList == null || checkList.Count <= 0)
			{
				return;
			}

			if (targetRectTransform)
			{
				// Refreshed every frame so the popup follows a moving target; for point targets
				// targetRect keeps the rect SetTarget built.
				targetRect = GetWorldRect(targetRectTransform);
			}

			if (processRectTransform == null)
			{
				processRectTransform = transform as RectTransform;
			}

			processRect = GetWorldRect(processRectTransform);

			// World size over local size gives the local-to-world scale; a zero local size yields
			// NaN (0/0), which is replaced by 1.
			var canvasScale = processRect.size / processRectTransform.rect.size;
			if (float.IsNaN(canvasScale.x))
			{
				canvasScale.x = 1f;
			}

			if (float.IsNaN(canvasScale.y))
			{
				canvasScale.y = 1f;
			}

			//执行适配
			processSize = processRect.size;
			var myInsideBorder = insideBorder;
			var myOusideBorder = outsideBorder;

			insideRect = new Rect(targetRect);
			// Grows by twice the border so each side gains one border: insideBorder (10,10) at
			// scale (2,2) adds 40 to width and height, 20 per side.
			CenterGrowUp(ref insideRect, canvasScale * (myInsideBorder * 2));

			outsideRect = new Rect(insideRect);
			CenterGrowUp(ref outsideRect, new Vector2(processSize.x * 2, processSize.y * 2));

			// Screen rect inset by outsideBorder on all sides: a 1920x1080 screen with border
			// (10,10) and scale 1 gives x 10..1910 and y 10..1070. Rects are compared against the
			// Screen size, so world coordinates are treated as screen pixels here.
			var bestCheckScreenRect = new Rect(myOusideBorder * canvasScale, new Vector2(Screen.width, Screen.height));
			bestCheckScreenRect.size = bestCheckScreenRect.size - myOusideBorder * 2 * canvasScale;

			Clamp(ref insideRect, bestCheckScreenRect);
			Clamp(ref outsideRect, bestCheckScreenRect);

			// The first pass rejects rects overlapping the target; if none qualifies, the second
			// pass accepts the first direction in the list. Nothing moves when the list is empty.
			if (TryPlaceDir(checkList, true, out var final, out var rect) || TryPlaceDir(checkList, false, out final, out rect))
			{
				processRectTransform.position = rect.center;
				// The arrow's allowed range comes from insideRect, while it aims at the raw
				// target's center.
				UpdateArrow(rect, insideRect, targetRect.center, canvasScale);
			}
		}

		/// <summary>
		/// 更新箭头
		/// </summary>
		private void UpdateArrow(Rect self, Rect target, Vector2 pos, Vector2 radio)
		{
			// Screen bounds, in the same screen units as the rects and positions.
			var canvasSize = new Rect(0, 0, Screen.width, Screen.height);
			var arrowSize = arrowRectTransform ? arrowRectTransform.sizeDelta * 0.5f : Vector2.zero;
			arrowSize = arrowSize * radio;
			// Spans from the lower of the two tops to the higher of the two bottoms: the overlap
			// when the rects overlap vertically, otherwise the gap. Self y 100..300 and target y
			// 250..400 give 250..300.
			var minY = Mathf.Min(self.yMax, target.yMax);
			var maxY = Mathf.Max(self.yMin, target.yMin);

			//控制y的最大最小范围
			var range_y = new Vector2(Mathf.Min(minY, maxY), Mathf.Max(minY, maxY));
			range_y.x = Mathf.Max(arrowSize.y, range_y.x);
			range_y.y = Mathf.Min(canvasSize.height - arrowSize.y, range_y.y);

			var minX = Mathf.Min(self.xMax, target.xMax);
			var maxX = Mathf.Max(self.xMin, target.xMin);
			//控制x的最大最小范围
			var range_x = new Vector2(Mathf.Min(minX, maxX), Mathf.Max(minX, maxX));
			range_x.x = Mathf.Max(arrowSize.x, range_x.x);
			range_x.y = Mathf.Min(canvasSize.width - arrowSize.x, range_x.y);

			if (arrowRectTransform)
			{
				// lerpPosY holds the clamped x and lerpPosX the clamped y of the target point;
				// half the arrow size is kept from the screen edges.
				var lerpPosY = Mathf.Clamp(pos.x, range_x.x, range_x.y);
				var lerpPosX = Mathf.Clamp(pos.y, range_y.x, range_y.y);
				//移动
				arrowRectTransform.position = new Vector3(lerpPosY, lerpPosX, 0);
				//旋转
				var arrowRot = pos - new Vector2(lerpPosY, lerpPosX);
				var arrowAngle = Vector2.SignedAngle(Vector2.right, arrowRot.normalized);
				arrowRectTransform.rotation = Quaternion.Euler(0, 0, arrowAngle);
			}
		}

		/// <summary>
		/// Returns the first direction whose rect passes the overlap test, or simply the first
		/// direction when checkOverlaps is false; returns false with a default rect when none
		/// passes.
		/// </summary>
		private bool TryPlaceDir(List<Dir> dirs, bool checkOverlaps, out Dir final, out Rect rect)
		{
			rect = default;
			final = Dir.Left;

			foreach (var dir in dirs)
			{
				rect = new Rect(Vector2.zero, processSize);
				rect.center = insideRect.center;

				if (dir is Dir.Left or Dir.LeftDown or Dir.LeftTop)
				{
					rect.x = outsideRect.xMin;
				}

				if (dir is Dir.Right or Dir.RightDown or Dir.RightTop)
				{
					rect.x = outsideRect.xMax - processSize.x;
				}

				if (dir is Dir.Top or Dir.LeftTop or Dir.RightTop)
				{
					rect.y = insideRect.yMax;
				}

				if (dir is Dir.Down or Dir.LeftDown or Dir.RightDown)
				{
					rect.y = insideRect.y - rect.height;
				}

				// y holds the allowed range for the bottom edge: from the outer rect's bottom up
				// to a limit chosen per direction, itself kept where the popup still fits inside
				// the outer rect.
				var y = new Vector2(outsideRect.y, 0);

				if (dir is Dir.Left or Dir.Right)
				{
					// For Left or Right the bottom may not rise above the target's center height.
					y.y = targetRect.center.y;
				}

				if (dir is Dir.Top or Dir.LeftTop or Dir.RightTop)
				{
					y.y = Mathf.Max(targetRect.yMax, insideRect.yMax);
				}

				if (dir is Dir.Down or Dir.LeftDown or Dir.RightDown)
				{
					y.y = insideRect.y - processSize.y;
				}

				y.y = Mathf.Clamp(y.y, outsideRect.y, outsideRect.yMax - processSize.y);

				rect.y = Mathf.Clamp(rect.y, y.x, y.y);

				var x = new Vector2(outsideRect.x, 0);

				if (dir is Dir.Top or Dir.Down)
				{
					x.y = targetRect.center.x;
				}

				if (dir is Dir.Left or Dir.LeftTop or Dir.LeftDown)
				{
					x.y = Mathf.Max(outsideRect.x, insideRect.x - processSize.x);
				}

				if (dir is Dir.Right or Dir.RightTop or Dir.RightDown)
				{
					x.y = outsideRect.xMax - processSize.x;
				}

				x.y = Mathf.Clamp(x.y, outsideRect.x, outsideRect.xMax - processSize.x);

				// Min and Max keep the bounds ordered, since x.y can end below x.x when the outer
				// rect is narrower than the popup.
				rect.x = Mathf.Clamp(rect.x,
					Mathf.Min(x.x, x.y),
					Mathf.Max(x.x, x.y));

				if (!checkOverlaps || !(rect.Overlaps(targetRect)))
				{
					// Pushes the accepted rect down so its top does not pass the outer rect's top.
					if (rect.yMax > outsideRect.yMax)
					{
						rect.y -= rect.yMax - outsideRect.yMax;
					}

					final = dir;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The size is lossy scale times local size and the center is the midpoint of the
		/// bottom-left and top-right world corners, so rotation does not change the size.
		/// </summary>
		static Rect GetWorldRect(RectTransform rectTransform)
		{
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);

			var scale = new Vector2(
				rectTransform.lossyScale.x * rectTransform.rect.size.x,
				rectTransform.lossyScale.y * rectTransform.rect.size.y);

			var rect = Rect.zero;
			rect.size = scale;
			rect.center = new Vector2(
				Mathf.Lerp(corners[0].x, corners[2].x, 0.5f),
				Mathf.Lerp(corners[0].y, corners[2].y, 0.5f));
			return rect;
		}

		/// <summary>
		/// Grows by size in total, half per side, keeping the center: (0,0,10,10) grown by (4,4)
		/// becomes (-2,-2,14,14).
		/// </summary>
		private static void CenterGrowUp(ref Rect rect, Vector2 size)
		{
			rect.size += size;
			rect.position -= size * 0.5f;
		}

		/// <summary>
		/// Moves each edge that passes max onto max; the opposite edge stays, so the rect shrinks
		/// rather than shifts.
		/// </summary>
		private static void Clamp(ref Rect rect, Rect max)
		{
			if (rect.xMin < max.xMin)
			{
				rect.xMin = max.xMin;
			}

			if (rect.xMax > max.xMax)
			{
				rect.xMax = max.xMax;
			}

			if (rect.yMin < max.yMin)
			{
				rect.yMin = max.yMin;
			}

			if (rect.yMax >= max.yMax)
			{
				rect.yMax = max.yMax;
			}
		}

		/// <summary>
		/// 使用默认检查模式
		/// </summary>
		public void SetTargetByDefault(RectTransform rectTransform)
		{
			SetTarget(rectTransform, checkList);
		}

		/// <summary>
		/// 使用默认检查模式
		/// </summary>
		public void SetTargetByDefault(Transform transform)
		{
			if (transform is RectTransform rt)
			{
				SetTarget(rt, checkList);
			}
		}

		/// <summary>
		/// 设置目标 会使用全部检查模式
		/// </summary>
		public void SetTarget(RectTransform rectTransform)
		{
			SetTarget(rectTransform, checkLists[CheckMode.All]);
		}

		/// <summary>
		/// 设置目标
		/// </summary>
		public void SetTarget(Vector2 scenePosition)
		{
			SetTarget(scenePosition, checkLists[CheckMode.All]);
		}

		/// <summary>
		/// 使用默认检查模式
		/// </summary>
		public void SetTargetByDefault(Vector2 scenePosition)
		{
			SetTarget(scenePosition, checkList);
		}

		/// <summary>
		/// 设置目标
		/// </summary>
		public void SetTarget(RectTransform rectTransform, CheckMode checkMode)
		{
			SetTarget(rectTransform, checkLists[checkMode]);
		}

		/// <summary>
		/// 设置目标
		/// </summary>
		public void SetTarget(Vector2 scenePosition, CheckMode checkMode)
		{
			SetTarget(scenePosition, checkLists[checkMode]);
		}

		/// <summary>
		/// 设置目标
		/// </summary>
		public void SetTarget(RectTransform rectTransform, List<Dir> checkList)
		{
			// Stores the given list reference, whereas SetCheckMode stores a copy; outside play
			// mode nothing more happens.
			targetRectTransform = rectTransform;

			this.checkList = checkList;

			if (!Application.isPlaying)
			{
				return;
			}

			enableUpdate = true;
			Update();
		}

		/// <summary>
		/// 设置目标
		/// </summary>
		public void SetTarget(Vector2 scenePosition, List<Dir> checkList)
		{
			targetRectTransform = null;
			// A 3x3 rect starting one unit below and left of the point: for (100,50) it spans x
			// 99..102 and y 49..52, centered at (100.5,50.5). Clearing targetRectTransform keeps
			// Update from overwriting it.
			targetRect = new Rect(-1, -1, 3, 3);
			targetRect.position += scenePosition;

			this.checkList = checkList;

			if (!Application.isPlaying)
			{
				return;
			}

			enableUpdate = true;
			Update();
		}

		/// <summary>
		/// 根据目标和方向原点的方向设定检查模式 
		/// </summary>
		public void SetTarget(RectTransform rectTransform, Vector2 mousePosition)
		{
			targetRect = RectTransformExtensions.GetWorldRect(rectTransform);
			// Directions are sorted by angle to the vector from the target center to the mouse,
			// closest first: a mouse directly to the right puts Right first, then RightTop and
			// RightDown at 45 degrees.
			var dir = mousePosition - targetRect.center;
			dir.Normalize();
			List<Dir> llist = new List<Dir>();
			llist.AddRange(
				from item in dirVector2Dict
				orderby Vector2.Angle(item.Value, dir)
				select item.Key);
			SetTarget(rectTransform, llist);
		}

		/// <summary>
		/// 根据目标和方向原点的方向设定检查模式 限定检查模式
		/// </summary>
		public void SetTarget(RectTransform rectTransform, Vector2 mousePosition, CheckMode checkMode)
		{
			targetRect = RectTransformExtensions.GetWorldRect(rectTransform);
			var dir = mousePosition - targetRect.center;
			dir.Normalize();
			List<Dir> llist = new List<Dir>();
			llist.AddRange(
				from item in checkLists[checkMode]
				orderby Vector2.Angle(dirVector2Dict[item], dir)
				select item);
			SetTarget(rectTransform, llist);
		}

		/// <summary>
		/// 改变查找模式
		/// </summary>
		public void SetCheckMode(CheckMode checkMode)
		{
			checkList = new List<Dir>(checkLists[checkMode]);
		}
	}
}
