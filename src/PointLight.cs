/*
 * A point light node whose position, color and intensity can be animated by curves; these are
 * copied into its XSISASPointLight after each update.
 */
using System;
using Microsoft.Xna.Framework;
using XSIXNARuntime;

namespace Cubicle
{
    public class PointLight : Object
    {
        /// <summary>
        /// Refreshed only in Update, so it reflects the last evaluated curves.
        /// </summary>
        public  XSISASPointLight pl = new XSISASPointLight();

        float intensity;
        Vector4 color;

        public PointLight(string name, Vector3 position, Vector4 color, float intensity)
        {
            this.name = name;
            this.position =  position;
            this.color = color;
            this.intensity = intensity;
        }


        public override void  Update(double time, double framerate)
        {
            base.Update(time, framerate);

            // Position becomes a homogeneous point with w = 1, and all four color components are
            // scaled by intensity; e.g. color (1,0.5,0,1) at intensity 2 gives (2,1,0,2).
            pl.Position = new Vector4(position, 1);
            pl.Color = color * intensity;
        }
        
        // Checks if this pointlight has been a curve attached and calculates its value at the given time
        public override void CheckCurves(double sceneTime, double framerate)
        {
            // Position curves are handled by the base; these cases set the color components and
            // intensity.
            base.CheckCurves(sceneTime, framerate);
            foreach (Curve curve in curveList)
            {
                switch (curve.name)
                {
                    case "red":
                        color.X = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "green":
                        color.Y = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "blue":
                        color.Z = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "alpha":
                        color.W = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "intensity":
                        intensity = curve.CalculateCurve(sceneTime, framerate);
                        break;
                }
            }
        }
    }
}
