using UnityEngine;

namespace CalveVan
{
    /// <summary>
    /// Cubic Bezier movement curve over time. Start and End are absolute (time in ms, movement);
    /// StartControl and EndControl are handles relative to Start and End. Evaluation finds the
    /// curve parameter for a time, then returns the movement there.
    /// </summary>
    public class BezierCurve : ISerialCurve
    {
        public Point Start { get; private set; }
        public Point StartControl { get; private set; }
        public Point End { get; private set; }
        public Point EndControl { get; private set; }

        public long StartTime => Start.X;
        public long EndTime => End.X;

        public BezierCurve(Point start, Point startControl, Point end, Point endControl)
        {
            Start = start;
            StartControl = startControl ?? new Point(0, 0);
            End = end;
            EndControl = endControl ?? new Point(0, 0);
        }

        /// <summary>
        /// A straight curve between two points.
        /// </summary>
        public BezierCurve(Point start, Point end) : this(start, new Point(0, 0), end, new Point(0, 0))
        {
        }

        private void GetAbsolute(out double x0, out double y0, out double x1, out double y1, out double x2, out double y2, out double x3, out double y3)
        {
            x0 = Start.X;
            y0 = Start.Y;
            x1 = Start.X + StartControl.X;
            y1 = Start.Y + StartControl.Y;
            x2 = End.X + EndControl.X;
            y2 = End.Y + EndControl.Y;
            x3 = End.X;
            y3 = End.Y;
        }

        private static double Cubic(double a, double b, double c, double d, double t)
        {
            double u = 1 - t;
            return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
        }

        /// <summary>
        /// The curve parameter whose time is timeInMS, found by bisection (time grows with the
        /// parameter while the handles stay inside the segment).
        /// </summary>
        public double GetParameterForTime(double timeInMS, float tolerance = 0.0001f)
        {
            GetAbsolute(out double x0, out _, out double x1, out _, out double x2, out _, out double x3, out _);
            if (timeInMS <= x0 || x3 <= x0)
            {
                return 0;
            }
            if (timeInMS >= x3)
            {
                return 1;
            }

            double low = 0;
            double high = 1;
            double t = (timeInMS - x0) / (x3 - x0);
            for (int i = 0; i < 100; i++)
            {
                double x = Cubic(x0, x1, x2, x3, t);
                if (System.Math.Abs(x - timeInMS) <= tolerance)
                {
                    break;
                }
                if (x < timeInMS)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
                t = (low + high) / 2;
            }
            return t;
        }

        /// <summary>
        /// Movement at a time; before the start and after the end the end values hold. A curve of
        /// no length (an instant move) is at its end.
        /// </summary>
        public float Evaluate(long timeInMS, float tolerance = 0.0001f)
        {
            if (timeInMS >= EndTime)
            {
                return End.Y;
            }
            if (timeInMS <= StartTime)
            {
                return Start.Y;
            }
            GetAbsolute(out _, out double y0, out _, out double y1, out _, out double y2, out _, out double y3);
            return (float)Cubic(y0, y1, y2, y3, GetParameterForTime(timeInMS, tolerance));
        }

        /// <summary>
        /// Splits the curve at a time into two curves that retrace it. When the time is not inside
        /// the curve, first is the whole curve and second is null.
        /// </summary>
        public void Bisect(long timeInMS, out BezierCurve first, out BezierCurve second, int maximumRecursionDepth = 1)
        {
            if (timeInMS <= StartTime || timeInMS >= EndTime)
            {
                first = Clone();
                second = null;
                return;
            }

            double t = GetParameterForTime(timeInMS);
            GetAbsolute(out double x0, out double y0, out double x1, out double y1, out double x2, out double y2, out double x3, out double y3);

            // de Casteljau subdivision.
            double ax = Lerp(x0, x1, t), ay = Lerp(y0, y1, t);
            double bx = Lerp(x1, x2, t), by = Lerp(y1, y2, t);
            double cx = Lerp(x2, x3, t), cy = Lerp(y2, y3, t);
            double dx = Lerp(ax, bx, t), dy = Lerp(ay, by, t);
            double ex = Lerp(bx, cx, t), ey = Lerp(by, cy, t);
            double fy = Lerp(dy, ey, t);

            Point split = new Point(timeInMS, (float)fy);
            first = new BezierCurve(Start, new Point(Round(ax - x0), (float)(ay - y0)), split, new Point(Round(dx - timeInMS), (float)(dy - fy)));
            second = new BezierCurve(split, new Point(Round(ex - timeInMS), (float)(ey - fy)), End, new Point(Round(cx - x3), (float)(cy - y3)));
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        private static long Round(double value)
        {
            return (long)System.Math.Round(value);
        }

        public BezierCurve Clone()
        {
            return new BezierCurve(Start, StartControl, End, EndControl);
        }

        public ISerialCurve CloneAndOffsetByTime(long timeOffset)
        {
            return new BezierCurve(new Point(Start.X + timeOffset, Start.Y), StartControl, new Point(End.X + timeOffset, End.Y), EndControl);
        }

        public ICommandIntent GetSetCurveCommandIntent(ISerialHardwareConfiguration hardwareConfiguration)
        {
            return new CommandIntent_SetBezierCurve(this, hardwareConfiguration);
        }
    }
}
