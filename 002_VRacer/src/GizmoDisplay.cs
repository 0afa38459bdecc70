/*
 * A singleton that collects debug shapes queued during a frame and renders them immediately when
 * Draw is called. Callers queue lines with DrawLine or spheres with DrawSphere. The static helpers
 * break boxes, circles, arcs, wire spheres and planes into lines through the same instance. Draw
 * first raises OnWillRender, so subscribers such as GizmoManager can queue their shapes just in
 * time. It then renders spheres with a mesh, plain lines and then overlay lines with GL, and
 * finally empties all three queues, so every shape must be queued again before each Draw. The four
 * materials are built in Awake from the public shader fields.
 */
using System;
using System.Collections.Generic;
using Meltetor.VR;
using UnityEngine;


public class GizmoDisplay : JMonoSingleton<GizmoDisplay>
{
    /// <summary>
    /// One queued line segment in world space with its colour. The two-argument constructor sets
    /// `drawDuration` to 0.
    /// </summary>
    public class LineInfo
    {
        public LineInfo(Vector3 start, Vector3 end, Color color)
        {
            this.start = start;
            this.end = end;
            this.color = color;
            this.drawDuration = 0;
        }

        public LineInfo(Vector3 start, Vector3 end, Color color, float drawDuration)
        {
            this.start = start;
            this.end = end;
            this.color = color;
            this.drawDuration = drawDuration;
        }

        public Vector3 start;
        public Vector3 end;
        public Color color;
        public float drawDuration;

        /// <summary>
        /// This uses Unity's Gizmos API, which only draws when called from a gizmo callback such as
        /// OnDrawGizmos. Draw does not use it.
        /// </summary>
        public void DrawGizmo()
        {
            Gizmos.color = color;
            Gizmos.DrawLine(start, end);
        }
    }

    /// <summary>
    /// One queued sphere. At render time it is scaled to a diameter of `2 * radius`, times
    /// `sphereDisplayScale`.
    /// </summary>
    public class SphereInfo
    {
        public Vector3 position;
        public float radius;
        public Color color;

        public SphereInfo(Vector3 position, float radius, Color color)
        {
            this.position = position;
            this.radius = radius;
            this.color = color;
        }
    }

    /// <summary>
    /// Raised at the start of Draw, before any queue is read, so shapes added by handlers are drawn
    /// in the same call.
    /// </summary>
    public event Action OnWillRender;
    
    /// <summary>
    /// Adds a line to the display
    /// </summary>
    /// <param name="start">The starting point of the line in worldspace</param>
    /// <param name="end">The end point of the line in worldspace</param>
    /// <param name="color">The color of the line</param>
    /// <param name="overlay">Draw on top of all other geometry</param>
    public void DrawLine(Vector3 start, Vector3 end, Color color, bool overlay)
    {
        // `overlay` only picks which list and material are used. Both branches also send the line
        // to Debug.DrawLine for the editor views.
        if (overlay)
        {
            m_linesOverlayToDraw.Add(new LineInfo(start, end, color));
            Debug.DrawLine(start, end, color);
        }
        else
        {
            m_linesToDraw.Add(new LineInfo(start, end, color)); 
            Debug.DrawLine(start, end, color);
        }
    }

    /// <summary>
    /// This takes no overlay flag, and Draw renders every sphere with the overlay material.
    /// </summary>
    public void DrawSphere(Vector3 center, float radius, Color color)
    {
        m_spheresToDraw.Add(new SphereInfo(center, radius, color));
    }

    /// <summary>
    /// Looks up the Camera component on the singleton's object on every access.
    /// </summary>
    public Camera Camera => GizmoDisplay.Instance.GetComponent<Camera>();

    /// <summary>
    /// Draws a box gizmo
    /// </summary>
    public static void DrawBox(Vector3 worldExtents, Vector3 worldCenter, Vector3 worldRight, Vector3 worldUp, Vector3 worldForward, Color color, bool overlay)
    {
        // The extents are half sizes along the three given axes. Every corner is the centre plus
        // or minus each of extX, extY and extZ. The twelve calls below draw four top edges, four
        // bottom edges and four vertical edges.
        Vector3 extX = worldExtents.x * worldRight;
        Vector3 extY = worldExtents.y * worldUp;
        Vector3 extZ = worldExtents.z * worldForward;
        GizmoDisplay instance = GizmoDisplay.Instance;

        // Drawing the top
        instance.DrawLine(worldCenter + extX + extY + extZ, worldCenter - extX + extY + extZ, color, overlay);
        instance.DrawLine(worldCenter + extX + extY - extZ, worldCenter - extX + extY - extZ, color, overlay);

        instance.DrawLine(worldCenter + extX + extY + extZ, worldCenter + extX + extY - extZ, color, overlay);
        instance.DrawLine(worldCenter - extX + extY + extZ, worldCenter - extX + extY - extZ, color, overlay);

        // Drawing the bottom
        instance.DrawLine(worldCenter + extX - extY + extZ, worldCenter - extX - extY + extZ, color, overlay);
        instance.DrawLine(worldCenter + extX - extY - extZ, worldCenter - extX - extY - extZ, color, overlay);

        instance.DrawLine(worldCenter + extX - extY + extZ, worldCenter + extX - extY - extZ, color, overlay);
        instance.DrawLine(worldCenter - extX - extY + extZ, worldCenter - extX - extY - extZ, color, overlay);

        // Drawing the sides
        instance.DrawLine(worldCenter + extX + extY + extZ, worldCenter + extX - extY + extZ, color, overlay);
        instance.DrawLine(worldCenter - extX + extY + extZ, worldCenter - extX - extY + extZ, color, overlay);
        instance.DrawLine(worldCenter - extX + extY - extZ, worldCenter - extX - extY - extZ, color, overlay);
        instance.DrawLine(worldCenter + extX + extY - extZ, worldCenter + extX - extY - extZ, color, overlay);
    }

    public static void DrawCircle(Vector3 position, Vector3 right, Vector3 forward, float radius, int sidesCount, Color color, bool overlay)
    {
        GizmoDisplay instance = GizmoDisplay.Instance;

        // The circle starts at angle 0, at `position + radius * right`, and turns toward
        // `forward`. After `sidesCount` steps it closes back on the start. With 4 sides the points
        // go right, forward, -right, -forward, right. With 0 sides the loop never runs and nothing
        // is drawn.
        float fAngleStep = Mathf.PI * 2 / sidesCount;
        Vector3 prevPoint = position + radius * right;
        for (int i = 1; i <= sidesCount; ++i)
        {
            Vector3 point = position + radius * (Mathf.Cos(i * fAngleStep) * right + Mathf.Sin(i * fAngleStep) * forward);
            instance.DrawLine(prevPoint, point, color, overlay);
            prevPoint = point;
        }
    }
    
    public static void DrawArc(Vector3 position, Vector3 right, Vector3 forward, float radius, float startAngle, float endAngle, int sidesCount, Color color, bool overlay)
    {
        GizmoDisplay instance = GizmoDisplay.Instance;

        // Angles are in degrees, measured from `forward` toward `right`, which is the opposite
        // start axis from DrawCircle. The segment count is the circle's side count scaled by the
        // span, plus one. For example, 32 sides from 0 to 90 degrees gives floor(8) + 1 = 9
        // segments, and any tiny span still gets one segment.
        int iter = Mathf.FloorToInt(sidesCount * ((endAngle - startAngle) / 360f)) + 1;
        Vector3 prevPoint = position + radius * (Mathf.Cos(startAngle * Mathf.Deg2Rad) * forward + Mathf.Sin(startAngle * Mathf.Deg2Rad) * right);
        for (int i = 1; i <= iter; ++i)
        {
            float ang = Mathf.Lerp(startAngle, endAngle, i * 1f/iter);
            Vector3 point = position + radius * (Mathf.Cos(ang * Mathf.Deg2Rad) * forward + Mathf.Sin(ang * Mathf.Deg2Rad) * right);
            instance.DrawLine(prevPoint, point, color, overlay);
            prevPoint = point;
        }
    }

    /// <summary>
    /// Draws three circles to represent a wire sphere shape
    /// </summary>
    public static void DrawWireSphere(Vector3 center, float radius, Color color, bool overlay)
    {
        // The three circles lie in the world XZ, XY and YZ planes with 32 sides each, whatever the
        // caller's orientation.
        DrawCircle(center, Vector3.right, Vector3.forward, radius, 32, color, overlay);
        DrawCircle(center, Vector3.right, Vector3.up, radius, 32, color, overlay);
        DrawCircle(center, Vector3.up, Vector3.forward, radius, 32, color, overlay);
    }

    /// <summary>
    /// The overlay flag is ignored, and the call forwards to the instance queue.
    /// </summary>
    public static void DrawSphere(Vector3 center, float radius, Color color, bool overlay)
    {
        GizmoDisplay.Instance.DrawSphere(center, radius, color);
    }

    /// <summary>
    /// Draws an axis to represent a plane
    /// </summary>
    public static void DrawPlane(Vector3 position, Vector3 normal, Color color, bool overlay)
    {
        GizmoDisplay instance = GizmoDisplay.Instance;
        instance.DrawLine(position, position + normal, color, overlay);
        // Crossing with world forward degenerates when the normal is close to the z axis, so world
        // up is used once `|normal.z|` exceeds 0.9. `v3` is a unit vector perpendicular to the
        // normal, and `v2` completes the basis for the square drawn around `position`.
        Vector3 v3 = Vector3.Cross(normal, Vector3.forward).normalized;
        if (Mathf.Abs(normal.z) > 0.9f)
        {
            v3 = Vector3.Cross(normal, Vector3.up).normalized;
        }
        Vector3 v2 = Vector3.Cross(normal, v3);
        instance.DrawLine(position + v3 + v2, position + v3 - v2, color, overlay);
        instance.DrawLine(position + v3 - v2, position - v3 - v2, color, overlay);
        instance.DrawLine(position - v3 - v2, position - v3 + v2, color, overlay);
        instance.DrawLine(position - v3 + v2, position + v3 + v2, color, overlay);
    }

    public Shader line;
    public Shader lineOverlay;
    public Shader sphere;
    public Shader sphereOverlay;

    /// <summary>
    /// Materials are created once here, so the shader fields must be assigned before this object
    /// wakes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_lineMaterial = new Material(line);
        m_lineOverlayMaterial = new Material(lineOverlay);
        m_sphereMaterial = new Material(sphere);
        m_sphereOverlayMaterial = new Material(sphereOverlay);
    }

    private Material m_lineMaterial;
    private Material m_lineOverlayMaterial;
    private Material m_sphereMaterial;
    private Material m_sphereOverlayMaterial;
    private List<LineInfo> m_linesToDraw = new List<LineInfo>();
    private List<LineInfo> m_linesOverlayToDraw = new List<LineInfo>();
    private List<SphereInfo> m_spheresToDraw = new List<SphereInfo>();


    /// <summary>
    /// A global multiplier applied to every rendered sphere's size.
    /// </summary>
    public static float sphereDisplayScale = 1f;

    private Mesh _sphereMesh;
    
    /// <summary>
    /// Created lazily. A temporary primitive sphere is made, its shared mesh is kept, and the
    /// object is destroyed at once.
    /// </summary>
    private Mesh SphereMesh
    {
        get
        {
            if (_sphereMesh == null)
            {
                var g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _sphereMesh = g.GetComponent<MeshFilter>().sharedMesh;
                DestroyImmediate(g);
            }

            return _sphereMesh;
        }
    }
    
    
    public bool Draw()
    {
        bool didDraw = false;

        // Subscribers run first so their queued shapes are included in this Draw.
        if (OnWillRender != null)
        {
            OnWillRender();
        }

        if (m_spheresToDraw.Count > 0)
        {
            didDraw = true;
            foreach (var sphere in m_spheresToDraw)
            {
                // The colour is set before SetPass, so each sphere gets its own colour.
                m_sphereOverlayMaterial.color = sphere.color;
                m_sphereOverlayMaterial.SetPass(0);
                          
                // Unity's primitive sphere has diameter 1, so radius 0.5 with scale 1 draws it at
                // its own size.
                Graphics.DrawMeshNow(SphereMesh, Matrix4x4.TRS(sphere.position, Quaternion.identity, sphereDisplayScale * 2 * sphere.radius * Vector3.one));
            }
        }
        
        if (m_linesToDraw.Count > 0)
        {
            didDraw = true;
            // The matrices are pushed and popped around the batch, and vertices are sent as
            // stored, in world coordinates.
            GL.PushMatrix();
            m_lineMaterial.SetPass(0);
            GL.Begin(GL.LINES);

            foreach(var line in m_linesToDraw)
            {
                line.drawDuration -= Time.deltaTime;
                {
                    GL.Color(line.color);
                    GL.Vertex3(line.start.x, line.start.y, line.start.z);
                    GL.Vertex3(line.end.x, line.end.y, line.end.z);
                }
            }

            GL.End();
            GL.PopMatrix();
        }

        // Overlay lines are drawn after the plain lines, with the overlay material.
        if (m_linesOverlayToDraw.Count > 0)
        {
            didDraw = true;
            GL.PushMatrix();
            m_lineOverlayMaterial.SetPass(0);
            GL.Begin(GL.LINES);

            foreach (var line in m_linesOverlayToDraw)
            {
                line.drawDuration -= Time.deltaTime;
                {
                    GL.Color(line.color);
                    GL.Vertex3(line.start.x, line.start.y, line.start.z);
                    GL.Vertex3(line.end.x, line.end.y, line.end.z);
                }
            }

            GL.End();
            GL.PopMatrix();
        }
        
        // Queues are emptied whether or not anything was drawn, so nothing carries over to the
        // next Draw.
        m_linesOverlayToDraw.Clear();
        m_linesToDraw.Clear();
        m_spheresToDraw.Clear();
        

        // True when at least one queue had content at the time of drawing.
        return didDraw;
    }
}
