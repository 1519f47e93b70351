/*
 * Builds a scene from an XML document: a tree of models, cameras and point lights with their
 * animation curves, which it then animates and draws. The parsing constructor walks every node
 * recursively. Recognised elements become objects whose children become their nested objects, and
 * cameras and lights are registered by name and in order; the first camera read becomes active.
 * Update decides from Start and End whether the scene is active and loops the animation over its
 * in–out length. Draw loads the active camera into the shared shader container before drawing each
 * top-level object, and NextCamera cycles cameras in document order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using XSIXNARuntime;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace Cubicle
{
  public class XSIScene
  {
    LinkedList<Object> objects = new LinkedList<Object>();
    SortedDictionary<string, Camera> cameraDictionary = new SortedDictionary<string, Camera>();
    SortedDictionary<string, PointLight> lightDictionary = new SortedDictionary<string, PointLight>();
    LinkedList<Camera> cameraList = new LinkedList<Camera>();
    List<PointLight> lightList = new List<PointLight>();
    Camera activeCamera = null;

    XSISASContainer sasContainer = new XSISASContainer();
    

    /// <summary>
    /// Write-only; an unknown name throws KeyNotFoundException and leaves the active camera
    /// unchanged.
    /// </summary>
    public string SetActiveCameraByName { set { activeCamera = cameraDictionary[value]; } }

    public double Start { get; set; }
    public double End { get; set; }
    public double In { get; set; }
    public double Out { get; set; }
    public double Rate { get; set; }
    public double Current { get; set; }

    /// <summary>
    /// Given "." as decimal separator in the parsing constructor, so numbers parse the same
    /// whatever the machine's culture.
    /// </summary>
    NumberFormatInfo provider = new NumberFormatInfo();

    bool active = false;

    /// <summary>
    /// Checked in Draw only; a hidden scene keeps updating, so its animation stays in step when
    /// shown again.
    /// </summary>
    public bool Hide { get; set; }

    public XSIScene(  LinkedList<Object> objects, XSISASContainer sasContainer,
                      double sceneIn, double sceneOut,
                      double startTime, double endTime,
                      double rate            )
    {
      // Uses the passed list and container directly instead of parsing; playback starts at Current
      // 0.
      this.objects = objects;
      this.sasContainer = sasContainer;
      this.In = sceneIn;
      this.Out = sceneOut;
      this.Start = startTime;
      this.End = endTime;
      this.Rate = rate;
      Current = 0;
    }

    public void Update(float time)
    {
      // Both bounds are inclusive. Outside this range the scene neither updates its objects nor
      // draws.
      if (time >= Start && time <= End)
      {
        active = true;
      }
      else
      {
        active = false;
      }
      if (active)
      {
        Current = time - Start;
        {
          foreach (Object o in objects)
          {
            // A zero-length range would make the modulo NaN, so Update returns before touching any
            // object. Otherwise time wraps: with In 0, Out 10 and Current 23, objects receive 3.
            if (Out - In == 0) return;
            o.Update(((Current % (Out - In))), Rate);
          }
        }
      }
    }
    public void Draw(string technique)
    {
      if (active && !Hide)
      {
        // Needs an active camera. Its view, eye position (w = 0) and projection are written into
        // the shared container and combined before any object draws with it.
        sasContainer.View = activeCamera.View();
        sasContainer.Camera.Position = new Vector4(activeCamera.EyePos(), 0f);
        sasContainer.Projection = activeCamera.Projection();
        sasContainer.ComputeViewAndProjection();

        foreach (Object o in objects)
        {
          // Each top-level object starts from the identity matrix. The colour passes give a null
          // technique, the depth pass "ssao".
          o.Draw(sasContainer, Matrix.Identity, technique);
        }
      }
    }
    public XSIScene(XmlDocument xmlDocument, double startTime, double endTime, ContentManager content)
    {
      provider.NumberDecimalSeparator = ".";
      XmlNode node = xmlDocument.DocumentElement;
      // Rate, in and out come from root attributes, and in and out are divided by rate: out 250 at
      // rate 25 gives Out 10, in the same unit as the time passed to Update.
      Rate = Convert.ToSingle(node.Attributes["rate"].Value, provider);
      In = (Convert.ToSingle(node.Attributes["in"].Value, provider)) / Rate;
      Out = (Convert.ToSingle(node.Attributes["out"].Value, provider)) / Rate;

      readNode(node, objects, content);

      this.Start = startTime;
      this.End = endTime;

      // Lights are collected while parsing and only handed to the container afterwards, so every
      // light reaches the shader wherever it sits in the tree.
      foreach (PointLight pl in lightList)
      {
        sasContainer.PointLights.Add(pl.pl);
      }
    }
    private void readNode(XmlNode node, LinkedList<Object> objects, ContentManager content)
    {
      Object tempObject;
      // A recognised node becomes the parent list for its children. Any other element or text node
      // is passed through, and its children attach to the list it was given.
      LinkedList<Object> tempObjects = objects;
      // Tried as camera, then model, then light; each reader returns null when the node is not its
      // kind.
      tempObject = readCamera(node);
      if (tempObject == null) tempObject = readModel(node, content);
      if (tempObject == null) tempObject = readLight(node);
      if (tempObject != null)
      {
        objects.AddLast(tempObject);
        tempObjects = tempObject.Objects;
      }
      if (node.HasChildNodes)
      {
        foreach (XmlNode child in node.ChildNodes)
        {
          readNode(child, tempObjects, content);
        }
      }
    }
    private Camera readCamera(XmlNode node)
    {
      Camera camera = null;
      if (node.Name == "CameraRoot")
      {
        // Expects a name attribute, posx/posy/posz-style children, a "camera" child with fov,
        // position, rotation and roll, and a "CameraInterest" child with position and rotation.
        // Any missing value makes the reads below throw.
        String name = node.Attributes["name"].Value;
        Vector3 position = getVector3(node, "pos");
        Vector3 rotation = getVector3(node, "rot");
        Vector3 scale = getVector3(node, "scl");
        XmlNode cameraViewTransformNode = node.SelectSingleNode("camera");
        XmlNode cameraInterestTransformNode = node.SelectSingleNode("CameraInterest");
        float fov = getFloat(cameraViewTransformNode, "fov");
        Vector3 viewPointPosition = getVector3(cameraViewTransformNode, "pos");
        Vector3 viewPointRotation = getVector3(cameraViewTransformNode, "rot");
        float roll = getFloat(cameraViewTransformNode, "roll");
        Object cameraViewTransform = new Object();
        cameraViewTransform.Position = viewPointPosition;
        cameraViewTransform.Rotation = viewPointRotation;
        Vector3 interestPointPosition = getVector3(cameraInterestTransformNode, "pos");
        Vector3 interestPointRotation = getVector3(cameraInterestTransformNode, "rot");
        Object cameraInterestTransform = new Object();
        cameraInterestTransform.Position = interestPointPosition;
        cameraInterestTransform.Rotation = interestPointRotation;
        camera = new Camera(name, position, rotation, cameraViewTransform, cameraInterestTransform, roll, fov, Demo.AspectRatio);
        camera.CurveList.AddRange(parseFcurves(node));
        camera.ViewPoint.CurveList.AddRange(parseFcurves(cameraViewTransformNode));
        camera.Interest.CurveList.AddRange(parseFcurves(cameraInterestTransformNode));
        // Add throws on a repeated camera name. The list keeps document order for NextCamera.
        cameraDictionary.Add(name, camera);
        cameraList.AddLast(camera);
        if (activeCamera == null) activeCamera = camera;
      }
      return camera;
    }
    private CustomModel readModel(XmlNode node, ContentManager content)
    {
      CustomModel model = null;
      // A model element without a uri becomes no object, but readNode still walks its children.
      if (node.Name == "model" && node.Attributes["uri"] != null)
      {
        String uri = node.Attributes["uri"].Value;
        Vector3 position = getVector3(node, "pos");
        Vector3 rotation = getVector3(node, "rot");
        Vector3 scale = getVector3(node, "scl");

        // One entry per polymsh child in document order: its technique attribute if present, else
        // the text of a nested technique element, else null.
        List<string> meshTechniques = GetMeshTechniques(node);

        model = new CustomModel(uri, "default_animation", content,meshTechniques, false, 1f);

        model.Position = position;
        model.Rotation = rotation;
        model.Scale = scale;
        model.CurveList.AddRange(parseFcurves(node));
      }
      return model;
    }
    private string GetMeshTechnique(XmlNode node)
    {
      string technique=null;
      XmlNode techniqueNode = node.SelectSingleNode("technique");
      if (techniqueNode != null) { technique = techniqueNode.InnerText; }
      return technique;
    }
    private List<string> GetMeshTechniques(XmlNode node)
    {
      List<string> techniqueList = new List<string>();
      XmlNodeList polymeshes = node.SelectNodes("polymsh");
      
      foreach(XmlNode n in polymeshes)
      {
        if (n != null && n.Attributes["technique"] != null)
        {
          techniqueList.Add(n.Attributes["technique"].Value);
        }
        else
        {
          techniqueList.Add(GetMeshTechnique(n));
        }
      }
      
      return techniqueList;
    }
    private PointLight readLight(XmlNode node)
    {
      PointLight light = null;
      if (node.Name == "light")
      {
        String name = node.Attributes["name"].Value;
        Vector3 position = getVector3(node, "pos");
        Vector4 color = getColor(node, "color");
        float intensity = getFloat(node, "intensity");
        light = new PointLight(name, position, color, intensity);
        light.CurveList.AddRange(parseFcurves(node));
        // As with cameras, a repeated light name makes Add throw.
        lightDictionary.Add(name, light);
        lightList.Add(light);
      }
      return light;
    }

    private float getFloat(XmlNode node, String name)
    {
      float f;
      XmlNode valueNode = node.SelectSingleNode(name);
      // Throws if the named child is missing or its text is not a number in the "." format.
      f = Convert.ToSingle(valueNode.InnerText, provider);
      return f;
    }
    private Vector3 getVector3(XmlNode parent, String name)
    {
      // Components come from children named by suffix, so "pos" reads posx, posy and posz.
      float x = getFloat(parent, name + "x");
      float y = getFloat(parent, name + "y");
      float z = getFloat(parent, name + "z");
      return new Vector3(x, y, z);
    }
    private Vector4 getColor(XmlNode parent, String name)
    {
      XmlNode colorNode = parent.SelectSingleNode(name);
      float r = getFloat(colorNode, "red");
      float g = getFloat(colorNode, "green");
      float b = getFloat(colorNode, "blue");
      float a = getFloat(colorNode, "alpha");
      return new Vector4(r, g, b, a);
    }
    private List<Curve> parseFcurves(XmlNode node)
    {
      List<Curve> result = new List<Curve>();
      XmlNodeList fCurves = node.SelectNodes("fcurve");

      foreach (XmlNode fcurve in fCurves)
      {
        XmlNodeList keys = fcurve.SelectNodes("key");
        // Curves with no keys are skipped entirely.
        if (keys.Count > 0)
        {
          int interpolation = Convert.ToInt16(fcurve.Attributes["interpolation"].Value);
          int extrapolation = Convert.ToInt16(fcurve.Attributes["extrapolation"].Value);
          float[,] keyvalues;
          // One row of six floats per key. A key whose text does not split on single spaces into
          // exactly six values leaves its row at zero.
          keyvalues = new float[keys.Count, 6];
          for (int j = 0; j < keys.Count; j++)
          {
            String[] values = keys[j].InnerText.Split(' ');
            if (values.Length == 6)
            {
              for (int k = 0; k < values.Length; k++)
              {
                String value = values[k];
                keyvalues[j, k] = Convert.ToSingle(value, provider);
              }
            }
          }
          Curve curve = new Curve(fcurve.Attributes["name"].Value, interpolation, extrapolation, keyvalues);
          result.Add(curve);
        }
      }
      return result;
    }
    internal void NextCamera()
    {
      // Steps to the next camera in document order and wraps after the last, so with cameras A, B,
      // C the step from C returns to A.
      if (cameraList.Find(activeCamera).Next != null)
      {
        activeCamera = cameraList.Find(activeCamera).Next.Value;
      }
      else
      {
        activeCamera = cameraList.First.Value;
      }
    }
  }
}
