/*
 * Base node of the scene graph, holding a local position, rotation and scale, a child list and a
 * list of named animation curves. Update evaluates this node's curves and then recurses into the
 * children. Draw only recurses and passes the parent matrix on unchanged, so applying the local
 * transform is left to subclasses such as CustomModel. Subclasses extend CheckCurves for their own
 * curve names and call the base for the transform curves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XSIXNARuntime;

namespace Cubicle
{
    // maintains local position, rotation and scale and a list of child objects.
    public class Object
    {
        /// <summary>
        /// Local transform values; Object itself never builds a matrix from them.
        /// </summary>
        protected Vector3 position = new Vector3(0, 0, 0);
        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }
        protected Vector3 rotation = new Vector3(0, 0, 0);  // in radians

        public Vector3 Rotation
        {
            get { return rotation;  }
            set { rotation = value; }
        }
        /// <summary>
        /// Defaults to 1 on each axis so that an unanimated scale leaves a composed world matrix
        /// unchanged.
        /// </summary>
        protected Vector3 scale = new Vector3(1, 1, 1);

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        protected string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        protected LinkedList<Object> objects = new LinkedList<Object>();

        public LinkedList<Object> Objects
        {
            get { return objects; }
        }
        /// <summary>
        /// Each curve is matched by its name in CheckCurves, and a name that no case recognises is
        /// ignored.
        /// </summary>
        protected List<Curve> curveList = new List<Curve>();
        public List<Curve> CurveList
        {
            get { return curveList; }
            set { curveList = value; }
        }

        // draws every object in order
        public virtual void Draw(XSISASContainer sasContainer, Matrix parent, string technique)
        {
            // The parent matrix is handed on as is; this node's own transform is not applied here.
            foreach (Object o in objects)
            {
                o.Draw(sasContainer,parent, technique);
            }
        }
        // Updates every object in order
        public virtual void Update(double time, double framerate)
        {
            // Curves are evaluated before the children update, and subclass overrides of
            // CheckCurves are reached through this call.
            CheckCurves(time, framerate);
            foreach (Object o in objects)
            {
                o.Update(time, framerate);
            }
        }
        // Checks if this object has been a curve attached and calculates its value at the given time
        public virtual void CheckCurves(double sceneTime, double framerate)
        {
            // If two curves share a name, the later one in the list sets the value.
            foreach (Curve curve in curveList)
            {
                switch (curve.name)
                {
                    case "posx":
                        position.X = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "posy":
                        position.Y = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "posz":
                        position.Z = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "rotx":
                        // Rotation curves are in degrees and stored as radians, e.g. 90 gives π/2;
                        // the rotx value is also appended to Demo.Output.
                        float val = curve.CalculateCurve(sceneTime, framerate);
                        Demo.Output += "  :" + val;
                        rotation.X = val/180 * MathHelper.Pi;
                        break;
                    case "roty":
                        val = curve.CalculateCurve(sceneTime, framerate);
                        rotation.Y = val /180 * MathHelper.Pi;
                        break;
                    case "rotz":
                        val = curve.CalculateCurve(sceneTime, framerate);
                        rotation.Z = val /180 * MathHelper.Pi;
                        break;
                    case "sclx":
                        scale.X = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "scly":
                        scale.Y = curve.CalculateCurve(sceneTime, framerate);
                        break;
                    case "sclz":
                        scale.Z = curve.CalculateCurve(sceneTime, framerate);
                        break;
                }
              
            }
        }
    }
}
