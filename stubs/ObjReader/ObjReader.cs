// Stand-in for the ObjReader package: ConvertString turns Wavefront OBJ text into GameObjects with meshes.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Parses OBJ text line by line into shared position, texture and normal lists, while a Group
/// collects vertices, UVs and triangle indices for the current o or g section. Every o or g line,
/// and the end of the text, turns the current group into a GameObject if it has triangles. Vertex
/// reuses one mesh vertex for each repeated v/vt/vn index triple, so corners shared by faces are
/// stored once.
/// </summary>
public class ObjReader
{
    public static readonly ObjReader use = new ObjReader();

    /// <summary>
    /// Reads v, vt, vn, f (v, v/vt, v//vn, v/vt/vn; negative indices; polygons as fans) and o/g, and makes one
    /// GameObject with a MeshFilter and a MeshRenderer per object or group that has faces.
    /// </summary>
    public GameObject[] ConvertString(string objString)
    {
        List<Vector3> pos = new List<Vector3>(), nrm = new List<Vector3>();
        List<Vector2> tex = new List<Vector2>();
        List<GameObject> result = new List<GameObject>();
        Group g = new Group("default");
        foreach (string raw in (objString ?? "").Split('\n'))
        {
            string[] p = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0)
                continue;
            switch (p[0])
            {
                case "v": pos.Add(new Vector3(F(p, 1), F(p, 2), F(p, 3))); break;
                case "vt": tex.Add(new Vector2(F(p, 1), F(p, 2))); break;
                case "vn": nrm.Add(new Vector3(F(p, 1), F(p, 2), F(p, 3))); break;
                case "o":
                case "g":
                    g.Make(result);
                    g = new Group(p.Length > 1 ? string.Join(" ", p, 1, p.Length - 1) : "default");
                    break;
                case "f":
                    int[] idx = new int[p.Length - 1];
                    for (int i = 1; i < p.Length; i++)
                        idx[i - 1] = g.Vertex(p[i], pos, tex, nrm);
                    for (int i = 2; i < idx.Length; i++)
                        g.tris.AddRange(new[] { idx[0], idx[i - 1], idx[i] });
                    break;
            }
        }
        g.Make(result);
        return result.ToArray();
    }

    static float F(string[] p, int i)
    {
        return i < p.Length ? float.Parse(p[i], CultureInfo.InvariantCulture) : 0f;
    }

    class Group
    {
        readonly string name;
        readonly Dictionary<string, int> map = new Dictionary<string, int>();
        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Vector2> uvs = new List<Vector2>();
        public readonly List<int> tris = new List<int>();
        bool hasUv;

        public Group(string name) { this.name = name; }

        static int Index(string s, int count)
        {
            int i = int.Parse(s, CultureInfo.InvariantCulture);
            return i < 0 ? count + i : i - 1;
        }

        public int Vertex(string token, List<Vector3> pos, List<Vector2> tex, List<Vector3> nrm)
        {
            string[] s = token.Split('/');
            int v = Index(s[0], pos.Count);
            int t = s.Length > 1 && s[1].Length > 0 ? Index(s[1], tex.Count) : -1;
            int n = s.Length > 2 && s[2].Length > 0 ? Index(s[2], nrm.Count) : -1;
            string key = v + "/" + t + "/" + n;
            int found;
            if (map.TryGetValue(key, out found))
                return found;
            verts.Add(pos[v]);
            uvs.Add(t >= 0 ? tex[t] : Vector2.zero);
            hasUv |= t >= 0;
            map[key] = verts.Count - 1;
            return verts.Count - 1;
        }

        public void Make(List<GameObject> result)
        {
            if (tris.Count == 0)
                return;
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = verts.ToArray();
            if (hasUv)
                mesh.uv = uvs.ToArray();
            mesh.triangles = tris.ToArray();
            GameObject go = new GameObject(name);
            go.AddComponent<MeshFilter>().mesh = mesh;
            go.AddComponent<MeshRenderer>();
            result.Add(go);
        }
    }
}
