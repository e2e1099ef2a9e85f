/*
 * Collects the touch points of one gesture and turns them into a drawing layer of the requested
 * type. Callers Reset before a new gesture, Add each point as it arrives, and then Create. The
 * points stay stored until Reset, so Create can be called again as more points arrive, each time
 * building a new layer. Every layer starts at the first point. Graffiti layers receive every later
 * point in order, while the other types receive only the last point as their end point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Seldenor.DrawingView.Android.Layers
{
    public class DrawingLayerFactory
    {
        /// <summary>
        /// Points of the current gesture in arrival order; index 0 is the start point for every
        /// layer type.
        /// </summary>
        private readonly IList<PointF> _previousTouches;

        public DrawingLayerFactory()
        {
            _previousTouches = new List<PointF>();
        }

        public void Reset()
        {
            _previousTouches.Clear();
        }

        public void Add(PointF point)
        {
            _previousTouches.Add(point);
        }

        public DrawingLayerBase Create(RectF frame, Color color, DrawingType drawingType)
        {
            // An empty list would make First() fail, so a clearer error is raised here. A single
            // point yields a layer whose end point is never changed.
            if (_previousTouches.Count < 1)
                throw new InvalidOperationException("It is required to pass at least one point in before creating a drawing layer");
            
            switch (drawingType)
            {
                case DrawingType.Arrow:
                    return CreateArrow(frame, color);
                case DrawingType.Line:
                    return CreateLine(frame, color);
                case DrawingType.RulerArrow:
                    return CreateRulerArrow(frame, color);
                case DrawingType.RulerLine:
                    return CreateRulerLine(frame, color);
                case DrawingType.Graffiti:
                    return CreateGraffiti(frame, color);
                case DrawingType.Text:
                    return CreateText(frame, color);
                default:
                    // Reached only for values outside the enum, such as an integer cast to
                    // DrawingType.
                    throw new InvalidOperationException($"Type {drawingType} is not supported");
            }
        }

        private DrawingLayerArrow CreateArrow(RectF frame, Color color)
        {
            var result = new DrawingLayerArrow(frame, _previousTouches.First(), color);
            // For points A, B, C only C is passed as the end point and B is dropped; the same rule
            // applies to line, ruler and text layers.
            if (_previousTouches.Count > 1)
                result.ChangeEndPoint(_previousTouches.Last());
            return result;
        }

        private DrawingLayerLine CreateLine(RectF frame, Color color)
        {
            var result = new DrawingLayerLine(frame, _previousTouches.First(), color);
            if (_previousTouches.Count > 1)
                result.ChangeEndPoint(_previousTouches.Last());
            return result;
        }

        private DrawingLayerRulerArrow CreateRulerArrow(RectF frame, Color color)
        {
            var result = new DrawingLayerRulerArrow(frame, _previousTouches.First(), color);
            if (_previousTouches.Count > 1)
                result.ChangeEndPoint(_previousTouches.Last());
            return result;
        }

        private DrawingLayerRulerLine CreateRulerLine(RectF frame, Color color)
        {
            var result = new DrawingLayerRulerLine(frame, _previousTouches.First(), color);
            if (_previousTouches.Count > 1)
                result.ChangeEndPoint(_previousTouches.Last());
            return result;
        }

        private DrawingLayerGraffiti CreateGraffiti(RectF frame, Color color)
        {
            var result = new DrawingLayerGraffiti(frame, _previousTouches.First(), color);

            // For points A, B, C the layer is constructed at A and then receives ChangeEndPoint(B)
            // followed by ChangeEndPoint(C), in arrival order.
            if (_previousTouches.Count > 1)
            {
                // Skip the first point and add the other points
                for (var i = 1; i < _previousTouches.Count; i++)
                {
                    var point = _previousTouches[i];
                    result.ChangeEndPoint(point);
                }
            }

            return result;
        }

        private DrawingLayerText CreateText(RectF frame, Color color)
        {
            var result = new DrawingLayerText(frame, _previousTouches.First(), color);
            if (_previousTouches.Count > 1)
                result.ChangeEndPoint(_previousTouches.Last());
            return result;
        }
    }
}
