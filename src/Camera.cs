/*
 * A look-at camera that is itself an animatable Object. ViewPoint (the eye) and Interest (the
 * target) are points in the camera's local space. They are rotated by the camera's rotation and
 * offset by its position to give world positions. EyePos and View share that transform, Projection
 * is built from Fov and AspectRatio, and Update drives the curves on the camera and on both
 * points.
 */
using System;
using Microsoft.Xna.Framework;

namespace Cubicle
{
    public class Camera : Object
    {
        public Object Interest = new Object(); // there are two local positions one for the place where the camera looks another one is the location of the camera itself.
        public Object ViewPoint = new Object();
        public float Roll;
        public float Fov;       // field of view (cone angle) in degrees
        public float AspectRatio;

        public Camera(string name, Vector3 position, Vector3 rotation, Object viewPoint, Object interest, float roll, float fov, float aspectRatio) {
            this.name = name;
            this.position = position;
            this.rotation = rotation;
            this.Interest = interest;
            this.ViewPoint = viewPoint;
            this.Fov = fov;
            this.AspectRatio=aspectRatio;
            this.Roll = roll;
        }
        /// <summary>
        /// Rotation acts X, then Y, then Z, and scale is ignored; e.g. rotation (0, π/2, 0) with
        /// ViewPoint at (0,0,10) yields (10,0,0) plus position.
        /// </summary>
        public Vector3 EyePos() {
            Matrix result = Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z);

            Vector3 leCamera = Vector3.Transform(ViewPoint.Position, result);  

            leCamera+=position;
            return leCamera;
        }
        // Create View Matrix
        public Matrix  View() {
            // The up vector is rolled only about world Z by Roll degrees and ignores the camera
            // rotation; Roll 90 turns (0,1,0) into (-1,0,0).
            Matrix result = Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z);
            Vector3 up = Vector3.Transform(Vector3.Up, Matrix.CreateRotationZ(MathHelper.ToRadians(Roll)));  //applies the rolling with the camera
            Vector3 leCamera = Vector3.Transform(ViewPoint.Position, result); 
            Vector3 interest = Vector3.Transform(Interest.Position, result);

            Matrix view = Matrix.CreateLookAt(leCamera+position, interest + position, up);
            return view;
        }
        // creates projection matrix
        public Matrix Projection() {
            // Fov is in degrees, and the near and far planes are fixed at 0.1 and 1000.
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(Fov), AspectRatio, .1f, 1000);

            return projection;
        }

        public override void Update(double time, double framerate)
        {
            base.Update(time,framerate);
            // ViewPoint and Interest are not added to the child list by this class, so they are
            // updated here to evaluate their own curves.
            Interest.Update(time, framerate);
            ViewPoint.Update(time, framerate);
        }
        
        // Checks if this object has been a curve attached and calculates its value at the given time
        public override void CheckCurves(double sceneTime, double framerate)
        {
            base.CheckCurves(sceneTime, framerate);
            foreach (Curve curve in curveList)
            {
                switch (curve.name)
                {
                    case "fov":
                        // Clamped into 1..179 degrees so the projection stays valid; e.g. a curve
                        // value of 200 becomes 179 and -5 becomes 1.
                        Fov = curve.CalculateCurve(sceneTime, framerate);
                        if (Fov >= 180)
                        {
                            Fov = 179;
                        }
                        if (Fov <= 0)
                        {
                            Fov = 1;
                        }
                        break;
                    case "roll":
                        // Roll stays in degrees and is not clamped.
                        Roll = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    
                }

            }
        }
    }
}
