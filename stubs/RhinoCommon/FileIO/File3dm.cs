// Stand-in for RhinoCommon (Rhino's SDK, not served): reading .3dm model files, which the served
// Rhino3dm package does; its objects' geometry comes over as the stand-in's geometry, with the user
// strings and user dictionaries that it carries.
extern alias R3;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using R3F = R3::Rhino.FileIO;
using R3G = R3::Rhino.Geometry;

namespace Rhino.FileIO
{
  public class File3dm : IDisposable
  {
    private readonly R3F.File3dm m_native;
    private File3dm(R3F.File3dm native) { m_native = native; Objects = new File3dmObjectTable(native.Objects); }

    /// <summary>The model in the file; null when it cannot be read.</summary>
    public static File3dm Read(string path)
    {
      if (!System.IO.File.Exists(path)) return null;
      var native = R3F.File3dm.Read(path);
      return native == null ? null : new File3dm(native);
    }

    public File3dmObjectTable Objects { get; }
    public void Dispose() => m_native.Dispose();
  }

  public class File3dmObjectTable : IEnumerable<File3dmObject>
  {
    private readonly List<File3dmObject> m_objects;
    internal File3dmObjectTable(R3F.File3dmObjectTable native) { m_objects = native.Select(o => new File3dmObject(Convert(o.Geometry))).ToList(); }
    public int Count => m_objects.Count;
    public IEnumerator<File3dmObject> GetEnumerator() => m_objects.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>The stand-in's geometry for the package's: meshes, curves, breps, extrusions and points.</summary>
    private static GeometryBase Convert(R3G.GeometryBase native)
    {
      GeometryBase geometry;
      switch (native)
      {
        case R3G.Mesh m:
          // Only vertices and faces come over, and the file mesh's normals, colours and texture
          // coordinates are dropped.
          var mesh = new Mesh();
          for (int i = 0; i < m.Vertices.Count; i++) { var v = m.Vertices[i]; mesh.m_vertices.Add(new Point3f(v.X, v.Y, v.Z)); }
          for (int i = 0; i < m.Faces.Count; i++) { var f = m.Faces.GetFace(i); mesh.m_faces.Add(new MeshFace(f.A, f.B, f.C, f.D)); }
          geometry = mesh;
          break;
        case R3G.Extrusion e: geometry = new Extrusion(e); break;
        case R3G.Curve c: geometry = Curve.Wrap(c); break;
        case R3G.Brep b: geometry = Brep.Wrap(b); break;
        case R3G.Point p: geometry = new Point(p.Location.ToRh()); break;
        // Other geometry, such as surfaces, annotations or SubD, gives a null Geometry here, where
        // Rhino's reader returns it.
        default: return null;
      }
      var strings = native.GetUserStrings();
      foreach (string key in strings.AllKeys) geometry.SetUserString(key, strings[key]);
      foreach (var data in native.UserData.OfType<R3::Rhino.DocObjects.Custom.UserDictionary>())
        foreach (var kv in data.Dictionary)
          Copy(geometry.UserDictionary, kv.Key, kv.Value);
      return geometry;
    }

    private static void Copy(Rhino.Collections.ArchivableDictionary target, string key, object value)
    {
      switch (value)
      {
        case bool b: target.Set(key, b); break;
        case int i: target.Set(key, i); break;
        case float f: target.Set(key, f); break;
        case double d: target.Set(key, d); break;
        case string s: target.Set(key, s); break;
        case Guid g: target.Set(key, g); break;
        case byte[] bytes: target.Set(key, bytes); break;
        case R3G.Point3d p: target.Set(key, p.ToRh()); break;
        case R3G.Vector3d v: target.Set(key, v.ToRh()); break;
      }
    }
  }

  public class File3dmObject
  {
    internal File3dmObject(GeometryBase geometry) { Geometry = geometry; }
    public GeometryBase Geometry { get; }
  }
}
