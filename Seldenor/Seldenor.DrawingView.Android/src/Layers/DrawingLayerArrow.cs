/*
 * Drawing layer that renders an arrow as two paths: a shaft from the start point to the end point
 * and a triangular head at the end point. The head's size scales with LineWidth: its base center
 * sits 4×LineWidth back along the line from the tip, and its two corners sit 2×LineWidth to either
 * side, perpendicular to the line. The method picks one of four branches from the quadrant of the
 * end point relative to the start, using absolute deltas and then applying the signs for that
 * quadrant.
 */
using System;
using Android.Graphics;
using Android.Runtime;

namespace Seldenor.DrawingView.Android.Layers {
	public class DrawingLayerArrow : DrawingLayerLineBase {
		/// <summary>
		/// Distance from the arrow tip back to the center of the head's base.
		/// </summary>
		protected float ControllPointMultiplier => LineWidth * 4;
		/// <summary>
		/// Half-width of the arrow head, measured perpendicular to the line.
		/// </summary>
		protected float PointUpDownMultiplier => LineWidth * 2;

		public DrawingLayerArrow (RectF frame, Color color) : base (frame, color) {
		}

		public DrawingLayerArrow (RectF frame, PointF startPoint, Color color) : base (frame, startPoint, color) {
		}

		protected override void MoveLinePath (PointF startPoint, PointF endPoint) {
			var line = new Path ();
			line.MoveTo (startPoint.X, startPoint.Y);
			line.LineTo (endPoint.X, endPoint.Y);
			line.Close ();
			Path arrow = CreateArrowWithStartPoint (startPoint, endPoint);
			// The shaft and the head are handed over together, replacing any earlier paths, each
			// time the end point moves.
			SetDrawingPaths (new Path[] { line, arrow });
		}
		protected Path CreateArrowWithStartPoint (PointF startPoint, PointF endPoint) {

			// Distance between startPoint and endPoint
			float length = DistanceBetweenPoints (startPoint, endPoint);

			// Controll point of arrow
			float multipliedX = ControllPointMultiplier * (Math.Abs (endPoint.X - startPoint.X) / length);
			// The unit direction (|dx|/length, |dy|/length) scales the offset. For example, with
			// LineWidth 2, start (0,0) and end (30,40), length is 50, so the offset is (4.8, 6.4)
			// and the control point is (25.2, 33.6).
			float multipliedY = ControllPointMultiplier * (Math.Abs (endPoint.Y - startPoint.Y) / length);

			PointF controllPoint;

			// Arrow starting point
			float insetMultipliedByY = PointUpDownMultiplier * (Math.Abs (endPoint.Y - startPoint.Y) / length);
			// Swapping the x and y components gives a perpendicular offset. In the same example it
			// is (3.2, 2.4), so the up point is (28.4, 31.2) and the down point is (22.0, 36.0).
			float insetMultipliedByX = PointUpDownMultiplier * (Math.Abs (endPoint.X - startPoint.X) / length);

			PointF upPoint;
			PointF downPoint;

			if (endPoint.X >= startPoint.X) {
				if (endPoint.Y >= startPoint.Y) {
					// * <- Start
					//    \
					//     * <- End
					controllPoint = new PointF (endPoint.X - multipliedX, endPoint.Y - multipliedY);
					upPoint = new PointF (controllPoint.X + insetMultipliedByY, controllPoint.Y - insetMultipliedByX);
					downPoint = new PointF (controllPoint.X - insetMultipliedByY, controllPoint.Y + insetMultipliedByX);
				}
				else {
					//     * <- End
					//    /
					// * <- Start
					controllPoint = new PointF (endPoint.X - multipliedX, endPoint.Y + multipliedY);
					upPoint = new PointF (controllPoint.X - insetMultipliedByY, controllPoint.Y - insetMultipliedByX);
					downPoint = new PointF (controllPoint.X + insetMultipliedByY, controllPoint.Y + insetMultipliedByX);
				}
			}
			else {
				if (endPoint.Y >= startPoint.Y) {
					// Start -> *
					//         /
					//        * <- End
					controllPoint = new PointF (endPoint.X + multipliedX, endPoint.Y - multipliedY);
					upPoint = new PointF (controllPoint.X - insetMultipliedByY, controllPoint.Y - insetMultipliedByX);
					downPoint = new PointF (controllPoint.X + insetMultipliedByY, controllPoint.Y + insetMultipliedByX);
				}
				else {
					// End -> *
					//         \
					//          * <- Start
					controllPoint = new PointF (endPoint.X + multipliedX, endPoint.Y + multipliedY);
					upPoint = new PointF (controllPoint.X + insetMultipliedByY, controllPoint.Y - insetMultipliedByX);
					downPoint = new PointF (controllPoint.X - insetMultipliedByY, controllPoint.Y + insetMultipliedByX);
				}
			}

			// Set arrow path
			var path = new Path ();
			// The closed path traces the triangle tip → down → up → tip.
			path.SetFillType (Path.FillType.EvenOdd);
			path.MoveTo (endPoint.X, endPoint.Y);
			path.LineTo (downPoint.X, downPoint.Y);
			path.LineTo (upPoint.X, upPoint.Y);
			path.LineTo (endPoint.X, endPoint.Y);

			return path;
		}
	}
}
