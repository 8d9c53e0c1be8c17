/*
 * Builds an asteroid belt as one mesh of N quads whose per-asteroid data is packed into vertex
 * attributes, then sends orbit, camera, time and fade values to two materials every frame. Awake
 * generates the mesh once and records the belt's edges as fractions of the span between two
 * reference orbits. Start looks up those two solar objects. Update rescales the belt between their
 * current orbits, so Start must have run before it.
 */
using UnityEngine;
using Evrerel.MathLib;

public class Belt : MonoBehaviour
{ 
    const double AuToGameScale = Evrerel.Astronomy.AstroConstants.AU;

    public int N = 2000;
    public double MinRadius = 2.5;
    public double MaxRadius = 3.6;
    public double yVariance = 0.3;
    public string smallName = "Mars";
    public string bigName = "Jupiter";
    /// <summary>
    /// Reference orbit radii; the belt edges are kept relative to the span between them, so the
    /// belt follows when those orbits are rescaled.
    /// </summary>
    public double smallRadius = 1.523679;
    public double bigRadius = 5.204267;

    MeshFilter meshFilter;
    MeshRenderer meshRenderer;

    Material pointMaterial;
    Material stoneMaterial;

    Evrerel.Sky.BaseSolarObject smallBase;
    Evrerel.Sky.BaseSolarObject bigBase;

    double MeanRadius;
    double minRelative;
    double maxRelative;

    void Awake () 
    {
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        // Material order matters: index 0 is the point material and index 1 the stone material, so
        // the renderer needs at least two.
        pointMaterial = meshRenderer.materials[0];
        stoneMaterial = meshRenderer.materials[1];

        MeanRadius = (MaxRadius + MinRadius) / 2;
        // With the defaults, (2.5 − 1.523679) / (5.204267 − 1.523679) ≈ 0.2653, and maxRelative
        // comes out at about 0.5641.
        minRelative = (MinRadius - smallRadius) / (bigRadius - smallRadius);
        maxRelative = (MaxRadius - smallRadius) / (bigRadius - smallRadius);

        meshFilter = gameObject.GetComponent<MeshFilter>();
        // An existing MeshFilter keeps its mesh and no asteroids are generated; the fractions
        // above are set first because Update needs them either way.
        if (meshFilter != null) 
        {
            return;
        }

        meshFilter = gameObject.AddComponent<MeshFilter>();
        meshFilter.mesh = new Mesh();

        // Seeded from the tick count, so each run gives a different belt.
        NormalRandom rnd = new NormalRandom(System.Environment.TickCount);

        Vector2[] uv = new Vector2[] {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(1, 0),
            new Vector2(1, 1)
        };

        Vector3[] vertices = new Vector3[N * 4];
        Vector3[] normals = new Vector3[N * 4];
        Vector4[] tangents = new Vector4[N * 4];
        Color[] colors = new Color[N * 4];
        int[] indices = new int[N * 6];

        for (int i = 0; i != N; ++i) 
        { 
            float phi = Random.Range(0, 2.0f * Mathf.PI);
            double y = rnd.Next(1.0);
            // The factor sqrt(1 − min(y², 0.9)) narrows theta's spread as |y| grows: y = 0.5 gives
            // sqrt(0.75) ≈ 0.87, and any y² of 0.9 or more bottoms out at sqrt(0.1) ≈ 0.32.
            double theta = rnd.Next(1.0) * System.Math.Sqrt(1 - MathEx.clamp(y * y, 0, 0.9));

            // Holds the raw parameters (phi, y, theta) rather than a point in space, and all four
            // corners of the quad share it.
            Vector3 position = new Vector3(phi, (float)y, (float)theta);
            for (int j = 0; j != 4; ++j) 
            { 
                vertices[i * 4 + j] = position;
            }


            // y maps linearly onto the radius: y = 0 lands on MeanRadius (3.05 with defaults) and
            // y = ±1 on an edge; larger |y| falls outside the band.
            double currentRadius = MeanRadius + y * (MaxRadius - MinRadius) / 2;
            // Kepler's third law: a period of r^1.5 years for r in AU gives 2π / r^1.5 radians per
            // year, e.g. r = 3.05 gives about 1.18.
            double angularSpeed = 2 * System.Math.PI / System.Math.Pow(currentRadius, 1.5);
            float angularSpeedF = (float)angularSpeed;
            // A random phase worth up to ±100 years of this asteroid's own motion.
            float offset = angularSpeedF * Random.Range(-100f, 100f);

            float type = Random.Range(0, 1.0f);
            normals[i * 4 + 0] = new Vector4(type, angularSpeedF, offset);
            normals[i * 4 + 1] = new Vector4(type, angularSpeedF, offset);
            normals[i * 4 + 2] = new Vector4(type, angularSpeedF, offset);
            normals[i * 4 + 3] = new Vector4(type, angularSpeedF, offset);

            Vector3 a = new Vector3(1, 0.7f, 0.7f);
            Vector3 b = new Vector3(0.9f, 1.0f, 0.9f);
            Vector3 c = new Vector3(0.7f, 0.9f, 1.0f);

            // r in [0, 2) picks a segment: below 1 it blends a toward b, above 1 it drops by one
            // and blends b toward c, so r = 1.5 gives (0.8, 0.95, 0.95).
            float r = Random.Range(0, 2.0f);
            if (r > 1)
            { 
                r--;
                a = b;
                b = c;
            }

            Vector3 color = a * (1 - r) + b * r;
            Color col = new Color(color.x, color.y, color.z, 1);

            for (int j = 0; j != 4; ++j) { colors[i * 4 + j] = col; }

            // t picks one of four half-size cells of the UV square through t / 2 and t % 2;
            // tangent xy keeps the corner's full UV and zw the same corner inside that cell, e.g.
            // t = 3 maps corner (0,0) to (0.5,0.5).
            int t = Random.Range(0, 4); // {0, 1, 2, 3}
            for (int j = 0; j != 4; ++j)
            { 
                tangents[i * 4 + j] = new Vector4(uv[j].x, uv[j].y, 0.5f * (uv[j].x + t / 2), 0.5f * (uv[j].y + t % 2));
            }
        }

        for (int i = 0; i != N; ++i) 
        { 
            indices[6 * i + 0] = i * 4 + 0;
            indices[6 * i + 1] = i * 4 + 1;
            indices[6 * i + 2] = i * 4 + 2;
            indices[6 * i + 3] = i * 4 + 2;
            indices[6 * i + 4] = i * 4 + 1;
            indices[6 * i + 5] = i * 4 + 3;


        }

        meshFilter.mesh.vertices = vertices;
        meshFilter.mesh.normals = normals;
        meshFilter.mesh.tangents = tangents;
        meshFilter.mesh.colors = colors;
        meshFilter.mesh.triangles = indices;
        SetMeshBounds(MaxRadius);
    }

    void Start() 
    {
        smallBase = Evrerel.Sky.Objects.Instance.SolarObjectByTag(smallName).baseObject;
        bigBase = Evrerel.Sky.Objects.Instance.SolarObjectByTag(bigName).baseObject;
    }

    void Update() 
    {
        var viewer = Evrerel.Sky.SkyCoreBase.Viewer;
        // The belt's origin moves to the negated viewer zero point.
        transform.position = -(Vector3)viewer.ZeroPoint;

        float smallOrbitMult = smallBase.OrbitLocalMultiplier * smallBase.OrbitGlobalMultiplier;
        float bigOrbitMult = bigBase.OrbitLocalMultiplier * bigBase.OrbitGlobalMultiplier;

        double smallRadius = this.smallRadius * smallOrbitMult;
        double bigRadius = this.bigRadius * bigOrbitMult;

        // The edges keep their Awake fractions of the span between the scaled orbits; with both
        // multipliers at 1 they return to MinRadius and MaxRadius.
        double MinRadius = smallRadius + (bigRadius - smallRadius) * minRelative;
        double MaxRadius = smallRadius + (bigRadius - smallRadius) * maxRelative;

        double MeanRadius = (MaxRadius + MinRadius) / 2;

        float _MeanRadius = (float)(MeanRadius * AuToGameScale);
        float _rVariance = (float)(((MaxRadius - MinRadius) / 2) * AuToGameScale);
        // Vertical thickness grows in proportion to how far the mean radius has been scaled from
        // its Awake value.
        float _yVariance = (float)(yVariance * AuToGameScale * MeanRadius / this.MeanRadius);

        float _MeanDistance = (float)(MeanRadius * AuToGameScale / viewer.UniversalTan);

        Vector3 position = (Vector3)(viewer.Position + viewer.ZeroPoint);
        // Julian years of 365.25 days since JD 2451545.0, e.g. JD 2451910.25 gives 1.0.
        float _Year = (float)((Evrerel.Sky.TimeManager.Instance.JD - 2451545.0) / 365.25); // J2000 is zero
        double asteroidPixelSize = Evrerel.Sky.SkyUtils.PixelSizeByRadius(viewer.UniversalHeight, viewer.UniversalTan, MinRadius * AuToGameScale, position.magnitude);
        double showFrom = 10 * Utils.NotRoundedPixelScale(1);
        double showUpTo = 15 * Utils.NotRoundedPixelScale(1);
        // If NotRoundedPixelScale(1) returns s, alpha is 0 below 10s pixels, 1 above 15s and
        // linear between, so 12.5s gives 0.5.
        float mAlpha = (float)MathEx.clamp01((asteroidPixelSize - showFrom) / (showUpTo - showFrom));

        // Both materials get identical values, so a new parameter must be set on each.
        pointMaterial.SetFloat("_MeanRadius", _MeanRadius);
        pointMaterial.SetFloat("_rVariance", _rVariance);
        pointMaterial.SetFloat("_yVariance", _yVariance);
        pointMaterial.SetVector("_CameraPos", position);
        pointMaterial.SetFloat("_MeanDistance", _MeanDistance);
        pointMaterial.SetFloat("_Year", _Year);
        pointMaterial.SetFloat("_Alpha", mAlpha);

        stoneMaterial.SetFloat("_MeanRadius", _MeanRadius);
        stoneMaterial.SetFloat("_rVariance", _rVariance);
        stoneMaterial.SetFloat("_yVariance", _yVariance);
        stoneMaterial.SetVector("_CameraPos", position);
        stoneMaterial.SetFloat("_MeanDistance", _MeanDistance);
        stoneMaterial.SetFloat("_Year", _Year);
        stoneMaterial.SetFloat("_Alpha", mAlpha);
        SetMeshBounds(MaxRadius);
    }

    /// <summary>
    /// An explicit box is used because the vertex positions hold packed parameters, not points; it
    /// is centred on the transform and 10 × maxRadius × AuToGameScale wide on each axis.
    /// </summary>
    void SetMeshBounds(double maxRadius)
    { 
        // Mesh bounds instead of extents
        var bounds = new Bounds(transform.position, Vector3.one * ((float)(10 * maxRadius * AuToGameScale)));
        meshFilter.mesh.bounds = bounds;
    }
}
