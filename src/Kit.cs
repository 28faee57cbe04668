using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Traqueur
{
    /// <summary>Materials, the mesh file and the joint rig of the model.</summary>
    internal static class Kit
    {
        static Shader shader;

        /// <summary>The model's materials, indexed by the mesh file's material numbers.</summary>
        internal static Material[] Materials;

        /// <summary>Looks up the shader Mat uses, once. Throws when the engine lacks it.</summary>
        internal static void Init()
        {
            if (shader != null) return;
            shader = Shader.Find("Standard");
            if (shader == null)
                throw new InvalidOperationException("Shader \"Standard\" not found.");
        }

        /// <summary>
        /// A new material on the Standard shader. Emission is turned on only when it is not black;
        /// alpha is the base colour's.
        /// </summary>
        internal static Material Mat(string name, float smoothness, float metallic, Color emission, float alpha)
        {
            var m = new Material(shader);
            m.name = name;
            m.color = new Color(1f, 1f, 1f, alpha);
            m.SetFloat("_Glossiness", smoothness);
            m.SetFloat("_Metallic", metallic);
            if (emission.r != 0f || emission.g != 0f || emission.b != 0f)
            {
                m.SetColor("_EmissionColor", emission);
                m.EnableKeyword("_EMISSION");
            }
            return m;
        }

        /// <summary>
        /// Reads the mesh file: UTF-8 lines "p NAME" (a new part), "m INDEX" (material of the
        /// faces that follow), "v X Y Z" (a vertex in model space), "f A B C" (a triangle,
        /// 1-based vertex numbers within the part). "#" lines and blank lines are skipped.
        /// Each part's vertices are moved into its joint's space (minus its pivot).
        /// </summary>
        internal static Dictionary<string, Part> LoadMeshes(byte[] data)
        {
            var parts = new Dictionary<string, Part>();
            string text = Encoding.UTF8.GetString(data);
            string[] lines = text.Split('\n');
            string name = null;
            var verts = new List<Vector3>();
            var faces = new List<int>(); // material, a, b, c per face
            int mat = 0;

            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                switch (t[0])
                {
                    case "p":
                        if (name != null) parts.Add(name, MakePart(name, verts, faces));
                        name = t[1];
                        verts.Clear();
                        faces.Clear();
                        mat = 0;
                        break;
                    case "m":
                        mat = int.Parse(t[1], CultureInfo.InvariantCulture);
                        break;
                    case "v":
                        verts.Add(new Vector3(Float(t[1]), Float(t[2]), Float(t[3])));
                        break;
                    case "f":
                        faces.Add(mat);
                        for (int k = 1; k <= 3; k++) faces.Add(int.Parse(t[k], CultureInfo.InvariantCulture) - 1);
                        break;
                }
            }
            if (name != null) parts.Add(name, MakePart(name, verts, faces));
            return parts;
        }

        static Part MakePart(string name, List<Vector3> verts, List<int> faces)
        {
            // Into the joint's space; a part the layout lacks stays in model space.
            int i = Array.IndexOf(ModelLayout.Parts, name);
            var v = new Vector3[verts.Count];
            for (int k = 0; k < v.Length; k++)
                v[k] = i >= 0 ? verts[k] - ModelLayout.Pivots[i] : verts[k];

            // One submesh per material, in order of first use.
            var mats = new List<int>();
            var tris = new List<List<int>>();
            for (int f = 0; f < faces.Count; f += 4)
            {
                int s = mats.IndexOf(faces[f]);
                if (s < 0)
                {
                    s = mats.Count;
                    mats.Add(faces[f]);
                    tris.Add(new List<int>());
                }
                tris[s].Add(faces[f + 1]);
                tris[s].Add(faces[f + 2]);
                tris[s].Add(faces[f + 3]);
            }

            var mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = v;
            mesh.subMeshCount = mats.Count;
            for (int s = 0; s < mats.Count; s++) mesh.SetTriangles(tris[s].ToArray(), s);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return new Part { Mesh = mesh, Materials = mats.ToArray() };
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// One joint per ModelLayout entry, at its pivot, under its parent joint (under the model
        /// for the root and the detached parts), carrying its part's mesh and materials
        /// (materials null: Kit.Materials). Returns the joints by name.
        /// </summary>
        internal static Dictionary<string, Transform> Build(Transform model, Dictionary<string, Part> meshes, Material[] materials)
        {
            var joints = new Dictionary<string, Transform>();
            Material[] source = materials ?? Materials;
            for (int i = 0; i < ModelLayout.Parts.Length; i++)
            {
                string name = ModelLayout.Parts[i];
                string parentName = ModelLayout.Parents[i];
                Transform parent;
                Vector3 local;
                if (parentName == "" || Array.IndexOf(ModelLayout.Detached, name) >= 0)
                {
                    parent = model;
                    local = ModelLayout.Pivots[i];
                }
                else
                {
                    parent = joints[parentName];
                    local = ModelLayout.Pivots[i] - ModelLayout.Pivots[Array.IndexOf(ModelLayout.Parts, parentName)];
                }

                var joint = new GameObject(name);
                joint.transform.SetParent(parent, false);
                joint.transform.localPosition = local;
                joints[name] = joint.transform;

                if (meshes != null && meshes.TryGetValue(name, out Part part))
                {
                    joint.AddComponent<MeshFilter>().sharedMesh = part.Mesh;
                    var mats = new Material[part.Materials.Length];
                    for (int k = 0; k < mats.Length; k++) mats[k] = source[part.Materials[k]];
                    joint.AddComponent<MeshRenderer>().sharedMaterials = mats;
                }
            }
            return joints;
        }
    }
}
