/*
 * Builds bevelled box meshes of 24 flat-shaded vertices, four per face, and can rebuild such a box
 * at a new size while carrying over UVs from an existing one. Construir places the vertices and
 * stitches faces, edge bevels and corners from them, taking each vertex's UV from a callback. Caja
 * supplies a size-based UV mapping and caches its results. CajaComo and EsCaja first check a
 * mesh's layout with Caras, and CajaComo uses three vertices per face that Caras records.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Mallas procedurales: cajas biseladas de 24 vértices, con 6 caras, 12 biseles
/// de arista y 8 esquinas triangulares.</summary>
public static class Malla
{
    /// <summary>
    /// Keyed by size, bevel and scale rounded to fixed decimals, so requests that round alike share
    /// one Mesh instance.
    /// </summary>
    private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();

    private static int Id(int a, int s, int sb, int sc)
    {
        // Packs face axis (0 to 2), face sign and the signs along the two other axes into 0 to 23.
        // For example, face -Y with signs +, - gives 1*8+0+2+0 = 10.
        return a * 8 + (s > 0 ? 4 : 0) + (sb > 0 ? 2 : 0) + (sc > 0 ? 1 : 0);
    }

    private static int V(int a, int s, int e1, int s1, int e2, int s2)
    {
        // Id expects signs in the order (a+1)%3 then (a+2)%3; this puts s1 and s2, given for axes
        // e1 and e2, into that order.
        int b = (a + 1) % 3;
        return e1 == b ? Id(a, s, s1, s2) : Id(a, s, s2, s1);
    }

    private static Mesh Construir(Vector3 c, Vector3 h, Vector3 r, System.Func<int, int, Vector3, Vector2> uv, string nombre)
    {
        // The bevel is capped at 45% of each half-extent. For example, h=0.5 and r=0.3 clamp to
        // 0.225, so the flat face still reaches 0.275 from the centre.
        for (int k = 0; k < 3; k++) r[k] = Mathf.Clamp(r[k], 0f, h[k] * 0.45f);

        var v = new Vector3[24];
        var n = new Vector3[24];
        var u = new Vector2[24];
        // 6 face quads, 12 bevel quads and 8 corner triangles give 44 triangles, or 132 indices.
        var t = new List<int>(132);

        void Tri(int p, int q, int s)
        {
            Vector3 f = Vector3.Cross(v[q] - v[p], v[s] - v[p]);
            // Drops degenerate triangles, such as the bevel quads when r is 0.
            if (f.sqrMagnitude < 1e-14f) return;
            // Swaps winding so the cross product points away from c, which holds for every
            // triangle because the box is convex around c.
            if (Vector3.Dot(f, (v[p] + v[q] + v[s]) / 3f - c) < 0f) { int x = q; q = s; s = x; }
            t.Add(p); t.Add(q); t.Add(s);
        }
        void Quad(int p, int q, int s, int w)
        {
            Tri(p, q, s);
            Tri(p, s, w);
        }

        for (int a = 0; a < 3; a++)
        {
            int b = (a + 1) % 3, d = (a + 2) % 3;
            for (int sb = -1; sb <= 1; sb += 2)
                for (int sc = -1; sc <= 1; sc += 2)
                    for (int sd = -1; sd <= 1; sd += 2)
                    {
                        Vector3 l = Vector3.zero;
                        l[a] = sb * h[a];
                        l[b] = sc * (h[b] - r[b]);
                        l[d] = sd * (h[d] - r[d]);
                        int id = Id(a, sb, sc, sd);
                        v[id] = c + l;
                        // Each vertex carries its own face's flat normal; bevel and corner
                        // triangles mix vertices of different faces, so they blend those normals.
                        Vector3 fn = Vector3.zero; fn[a] = sb;
                        n[id] = fn;
                        u[id] = uv(a, sb, c + l);
                    }
        }
        for (int a = 0; a < 3; a++)
            for (int s = -1; s <= 1; s += 2)
                Quad(Id(a, s, -1, -1), Id(a, s, 1, -1), Id(a, s, 1, 1), Id(a, s, -1, 1));
        for (int a = 0; a < 3; a++)
            for (int b = a + 1; b < 3; b++)
            {
                int d = 3 - a - b;
                for (int s = -1; s <= 1; s += 2)
                    for (int e = -1; e <= 1; e += 2)
                        Quad(V(a, s, b, e, d, -1), V(a, s, b, e, d, 1), V(b, e, a, s, d, 1), V(b, e, a, s, d, -1));
            }
        for (int sa = -1; sa <= 1; sa += 2)
            for (int sb = -1; sb <= 1; sb += 2)
                for (int sc = -1; sc <= 1; sc += 2)
                    Tri(V(0, sa, 1, sb, 2, sc), V(1, sb, 0, sa, 2, sc), V(2, sc, 0, sa, 1, sb));

        Mesh m = new Mesh { name = nombre, vertices = v, normals = n, uv = u, triangles = t.ToArray() };
        m.RecalculateBounds();
        m.RecalculateTangents();
        return m;
    }

    /// <summary>Caja biselada de tamaño `tam` con bisel `r`, guardada en caché.</summary>
    public static Mesh Caja(Vector3 tam, float r, float esc = 1f)
    {
        string k = tam.x.ToString("0.000") + "|" + tam.y.ToString("0.000") + "|" + tam.z.ToString("0.000") + "|" + r.ToString("0.0000") + "|" + esc.ToString("0.00");
        // `&& m` uses Unity's object test, so a destroyed cached mesh is rebuilt.
        if (cache.TryGetValue(k, out Mesh m) && m) return m;

        // Eje de veta (el más largo): va siempre a la coordenada V de la UV.
        int veta = (tam.x >= tam.y && tam.x >= tam.z) ? 0 : (tam.y >= tam.z ? 1 : 2);
        // Desfase según el tamaño: el moteado no repite patrón entre piezas de distinta medida.
        float desf = (tam.x * 7.3f + tam.y * 3.1f + tam.z * 5.7f) % 1f;
        // For tam (1, 2, 0.5) the offset is 16.35 % 1 = 0.35; V gets 0.37 of it, so U and V shift
        // by different amounts.
        m = Construir(Vector3.zero, tam * 0.5f, Vector3.one * r,
            (a, s, p) =>
            {
                int b = (a + 1) % 3, d = (a + 2) % 3;
                if (b == veta) { int q = b; b = d; d = q; }
                return new Vector2(p[b] / esc + desf, p[d] / esc + desf * 0.37f);
            }, "Caja_bisel");
        cache[k] = m;
        return m;
    }

    private static bool Caras(Mesh o, out Vector3[] vs, out Vector2[] us, out int[,] tri)
    {
        vs = null; us = null; tri = null;
        // Unreadable meshes can't return vertex data, so they are rejected first.
        if (!o || !o.isReadable || o.vertexCount != 24 || o.subMeshCount != 1) return false;
        vs = o.vertices;
        Vector3[] nm = o.normals;
        us = o.uv;
        if (nm.Length != 24 || us.Length != 24) return false;
        tri = new int[6, 3];
        int[] veces = new int[6];
        for (int i = 0; i < 24; i++)
        {
            Vector3 m = nm[i];
            int a = Mathf.Abs(m.x) > .9f ? 0 : Mathf.Abs(m.y) > .9f ? 1 : Mathf.Abs(m.z) > .9f ? 2 : -1;
            if (a < 0) return false;
            // Face index is 2a, plus 1 when the normal is positive, matching the index CajaComo
            // uses.
            int f = a * 2 + (m[a] > 0f ? 1 : 0);
            // Keeps the first three vertices of each face as that face's frame for CajaComo.
            if (veces[f] < 3) tri[f, veces[f]] = i;
            veces[f]++;
        }
        for (int f = 0; f < 6; f++) if (veces[f] != 4) return false;
        return true;
    }

    /// <summary>Caja biselada que ocupa `sub`, con las UV interpoladas desde la cara
    /// equivalente de `orig`; null si `orig` no tiene la topología de Caja().</summary>
    public static Mesh CajaComo(Mesh orig, Bounds sub, Vector3 r)
    {
        if (!Caras(orig, out Vector3[] vs, out Vector2[] us, out int[,] tri)) return null;
        return Construir(sub.center, sub.extents, r, (a, s, p) =>
        {
            // Same face index as in Caras, selecting orig's three frame vertices for this face.
            int c = tri[a * 2 + (s > 0 ? 1 : 0), 0], b = tri[a * 2 + (s > 0 ? 1 : 0), 1], d = tri[a * 2 + (s > 0 ? 1 : 0), 2];
            Vector3 e1 = vs[b] - vs[c], e2 = vs[d] - vs[c], q = p - vs[c];
            float ll = Vector3.Dot(e1, e1), har = Vector3.Dot(e1, e2), rr = Vector3.Dot(e2, e2);
            // Solves q ≈ x·e1 + y·e2 by least squares through the 2x2 Gram system; den is its
            // determinant, near zero when e1 and e2 are parallel.
            float k1 = Vector3.Dot(q, e1), k2 = Vector3.Dot(q, e2), den = ll * rr - har * har;
            if (Mathf.Abs(den) < 1e-12f) return us[c];
            float x = (k1 * rr - k2 * har) / den, y = (ll * k2 - har * k1) / den;
            // The UVs follow the same affine map, so they extend beyond orig's UV range when sub
            // reaches past orig's face.
            return us[c] + x * (us[b] - us[c]) + y * (us[d] - us[c]);
        }, orig.name + "_bisel");
    }

    /// <summary>Malla con la topología exacta de Caja() (24 vértices, 6 caras de 4).</summary>
    public static bool EsCaja(Mesh o)
    {
        return Caras(o, out _, out _, out _);
    }
}
