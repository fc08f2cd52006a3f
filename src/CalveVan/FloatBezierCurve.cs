namespace CalveVan
{
    /// <summary>
    /// Cubic Bezier over a normalized X span, used to draw graph lines. Start and End are absolute;
    /// StartControl and EndControl are handles relative to them.
    /// </summary>
    public class FloatBezierCurve
    {
        public FloatPoint Start { get; }
        public FloatPoint StartControl { get; }
        public FloatPoint End { get; }
        public FloatPoint EndControl { get; }

        public FloatBezierCurve(FloatPoint start, FloatPoint startControl, FloatPoint end, FloatPoint endControl)
        {
            Start = start;
            StartControl = startControl;
            End = end;
            EndControl = endControl;
        }

        private static float Cubic(float a, float b, float c, float d, float t)
        {
            float u = 1 - t;
            return u * u * u * a + 3 * u * u * t * b + 3 * u * t * t * c + t * t * t * d;
        }

        /// <summary>
        /// Y at an X: the curve parameter for X is found by bisection to within tolerance.
        /// </summary>
        public float Evaluate(float x, float tolerance)
        {
            float x0 = Start.X, x1 = Start.X + StartControl.X, x2 = End.X + EndControl.X, x3 = End.X;
            float y0 = Start.Y, y1 = Start.Y + StartControl.Y, y2 = End.Y + EndControl.Y, y3 = End.Y;
            if (x <= x0)
            {
                return y0;
            }
            if (x >= x3)
            {
                return y3;
            }

            float low = 0, high = 1, t = (x - x0) / (x3 - x0);
            for (int i = 0; i < 64; i++)
            {
                float current = Cubic(x0, x1, x2, x3, t);
                if (System.Math.Abs(current - x) <= tolerance)
                {
                    break;
                }
                if (current < x)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
                t = (low + high) / 2;
            }
            return Cubic(y0, y1, y2, y3, t);
        }
    }
}
