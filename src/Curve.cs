using System;

namespace Cubicle
{
    /// <summary>
    /// An XSI function curve. Each key is six numbers: frame, value, left tangent (dx, dy) and right
    /// tangent (dx, dy), the tangents relative to their key. Interpolation: 1 constant, 2 linear,
    /// 3 cubic. Extrapolation: 1 constant, 2 linear, 3 periodic, 4 periodic relative.
    /// </summary>
    public class Curve
    {
        public string name;
        int interpolation;
        int extrapolation;
        float[,] keys;

        public Curve(string name, int interpolation, int extrapolation, float[,] keys)
        {
            this.name = name;
            this.interpolation = interpolation;
            this.extrapolation = extrapolation;
            this.keys = keys;
        }

        public float CalculateCurve(double seconds, double framerate)
        {
            double frame = seconds * framerate;
            int last = keys.GetLength(0) - 1;
            if (last == 0) return keys[0, 1];
            double first = keys[0, 0], end = keys[last, 0], length = end - first;
            if (frame < first || frame > end)
            {
                switch (extrapolation)
                {
                    case 2:
                        // Carries on along the end key's outer tangent.
                        int key = frame < first ? 0 : last;
                        int tangent = frame < first ? 2 : 4;
                        double dx = keys[key, tangent], dy = keys[key, tangent + 1];
                        return (float)(keys[key, 1] + (dx == 0 ? 0 : (frame - keys[key, 0]) * dy / dx));
                    case 3:
                    case 4:
                        double cycles = Math.Floor((frame - first) / length);
                        double offset = extrapolation == 4 ? cycles * (keys[last, 1] - keys[0, 1]) : 0;
                        return (float)(Interpolate(frame - cycles * length) + offset);
                    default:
                        return keys[frame < first ? 0 : last, 1];
                }
            }
            return (float)Interpolate(frame);
        }

        double Interpolate(double frame)
        {
            int i = 0;
            while (i < keys.GetLength(0) - 2 && frame > keys[i + 1, 0]) i++;
            double x0 = keys[i, 0], y0 = keys[i, 1], x3 = keys[i + 1, 0], y3 = keys[i + 1, 1];
            switch (interpolation)
            {
                case 1:
                    return frame < x3 ? y0 : y3;
                case 3:
                    // A Bezier segment through the right tangent of key i and the left one of key i + 1;
                    // the parameter at this frame is found by halving.
                    double x1 = x0 + keys[i, 4], y1 = y0 + keys[i, 5];
                    double x2 = x3 + keys[i + 1, 2], y2 = y3 + keys[i + 1, 3];
                    double low = 0, high = 1, t = 0.5;
                    for (int step = 0; step < 40; step++, t = (low + high) / 2)
                    {
                        if (Bezier(x0, x1, x2, x3, t) < frame) low = t; else high = t;
                    }
                    return Bezier(y0, y1, y2, y3, t);
                default:
                    return x3 == x0 ? y0 : y0 + (y3 - y0) * (frame - x0) / (x3 - x0);
            }
        }

        static double Bezier(double p0, double p1, double p2, double p3, double t)
        {
            double u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }
    }
}
