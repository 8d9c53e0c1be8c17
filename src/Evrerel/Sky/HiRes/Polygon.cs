/*
 * Represents a four-corner shape in the XY plane and tests whether it overlaps the unit square
 * that spans 0 to 1 on both axes. Corners are flattened from Vector3 by dropping z. Set always
 * rebuilds the edge vectors, which both the area formula and the separating-axis test read.
 * EQuadCollision compares the shape's X and Y extents with the square, then projects both shapes
 * onto the normal of each polygon edge, and the first axis that shows a positive gap proves the
 * shapes are apart.
 */
using UnityEngine;

namespace Evrerel.Sky.HiRes
{
    public class Polygon
    {
        public Vector2[] Points;
        public Vector2[] Edges;
        public Polygon(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Points = new Vector2[4];
            Edges = new Vector2[4];
            Set(p0, p1, p2, p3);
        }

        public void Set(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Points[0] = p0;
            Points[1] = p1;
            Points[2] = p2;
            Points[3] = p3;
            RecalcEdges();
        }

        public void RecalcEdges()
        {
            // Each edge runs from the earlier corner to the later one along the outline P1, P0,
            // P2, P3, P1, so corners are expected in grid order rather than around the rim. For
            // example, P0(0,0), P1(1,0), P2(0,1) and P3(1,1) give edges (-1,0), (0,1), (1,0) and
            // (0,-1).
            Edges[0] = Points[0] - Points[1];
            Edges[1] = Points[2] - Points[0];
            Edges[2] = Points[3] - Points[2];
            Edges[3] = Points[1] - Points[3];
        }

        public float Square()
        {
            // Splits the quad into two triangles along the P0 to P3 diagonal, using the cross
            // product of edges 0 and 3 and the cross product of edges 1 and 2. For the unit-square
            // corners above, |(-1)(-1) - 0| = 1 and |0 - 1| = 1, so the area is 0.5 × (1 + 1) = 1.
            return 0.5f * (Mathf.Abs(Edges[0].x * Edges[3].y - Edges[0].y * Edges[3].x) + Mathf.Abs(Edges[1].x * Edges[2].y - Edges[1].y * Edges[2].x));
        }

        /// <summary>
        ///   <para>Calculates the minimum and maximum scalar values when <paramref name="polygon" /> is projected onto <paramref name="axis" />.</para>
        /// </summary>
        /// <param name="axis">Axis along which <paramref name="polygon" /> is projected.</param>
        /// <param name="polygon">Projected polygon.</param>
        /// <param name="min">Minimum value of <paramref name="polygon" /> when projected onto <paramref name="axis" />.</param>
        /// <param name="max">Maximum value of <paramref name="polygon" /> when projected onto <paramref name="axis" />.</param>
        public static void ProjectPolygon(Vector2 axis, Polygon polygon, out float min, out float max)
        {
            // Seeds both bounds with the first point, so the loop starts at index 1. The else
            // branch loses nothing, because a value below min cannot also exceed max.
            float f = Vector2.Dot(axis, polygon.Points[0]);
            min = f;
            max = f;
            int num = polygon.Points.Length;
            for (int i = 1; i < num; i++)
            {
                f = Vector2.Dot(polygon.Points[i], axis);
                if (f < min)
                {
                    min = f;
                }
                else
                {
                    if (f > max)
                    {
                        max = f;
                    }
                }
            }
        }

        /// <summary>
        /// Axes need not be unit length, because both shapes are projected onto the same axis and
        /// only the sign of the gap is used.
        /// </summary>
        public void ProjectAxis(Vector2 axis, out float min, out float max)
        {
            float f = Vector2.Dot(axis, Points[0]);
            min = f;
            max = f;
            int num = Points.Length;
            for (int i = 1; i < num; i++)
            {
                f = Vector2.Dot(Points[i], axis);
                if (f < min)
                {
                    min = f;
                }
                else
                {
                    if (f > max)
                    {
                        max = f;
                    }
                }
            }
        }

        public static void ProjectEQuad(Vector2 axis, out float min, out float max)
        {
            // The unit square's corners (0,0), (1,0), (0,1) and (1,1) project to 0, axis.x, axis.y
            // and axis.x + axis.y, so the start value of 0 covers the origin corner. For example,
            // axis (1,-2) gives 0, 1, -2 and -1, so min is -2 and max is 1.
            min = max = 0.0f;

            float p0 = axis.x;
            float p1 = axis.y;
            float p2 = axis.x + axis.y;

            if (p0 < min)
            {
                min = p0;
            }
            else if (p0 > max)
            {
                max = p0;
            }

            if (p1 < min)
            {
                min = p1;
            }
            else if (p1 > max)
            {
                max = p1;
            }

            if (p2 < min)
            {
                min = p2;
            }
            else if (p2 > max)
            {
                max = p2;
            }
        }

        public void ProjectX(out float min, out float max)
        {
            min = max = Points[0].x;

            float p0 = Points[1].x;
            float p1 = Points[2].x;
            float p2 = Points[3].x;

            if (p0 < min)
            {
                min = p0;
            }
            else if (p0 > max)
            {
                max = p0;
            }

            if (p1 < min)
            {
                min = p1;
            }
            else if (p1 > max)
            {
                max = p1;
            }

            if (p2 < min)
            {
                min = p2;
            }
            else if (p2 > max)
            {
                max = p2;
            }
        }
        public void ProjectY(out float min, out float max)
        {
            min = max = Points[0].y;
            
            float p0 = Points[1].y;
            float p1 = Points[2].y;
            float p2 = Points[3].y;

            if (p0 < min)
            {
                min = p0;
            }
            else if (p0 > max)
            {
                max = p0;
            }

            if (p1 < min)
            {
                min = p1;
            }
            else if (p1 > max)
            {
                max = p1;
            }

            if (p2 < min)
            {
                min = p2;
            }
            else if (p2 > max)
            {
                max = p2;
            }
        }








        public bool EQuadCollision()
        {
            float min;
            float max = 0.0f;
            float emin = 0.0f;
            float emax = 1.0f;
            // X and Y are the square's own edge normals, so its range 0 to 1 is known without
            // projecting. The gap is measured from whichever interval starts lower. For example,
            // polygon X extents of 1.5 to 2 give 1.5 - 1 = 0.5, so the method returns false.
            ProjectX(out min, out max);
            float f1 = 0.0f;
            if (min < emin)
            {
                f1 = emin - max;
            }
            else
            {
                f1 = min - emax;
            }

            // Only a strictly positive gap separates the shapes, so touching edges with a gap of 0
            // count as overlap.
            if (f1 > 0.0f)
            {
                return false;
            }

            ProjectY(out min, out max);
            float f2 = 0.0f;
            if (min < emin)
            {
                f2 = emin - max;
            }
            else
            {
                f2 = min - emax;
            }

            if (f2 > 0.0f)
            {
                return false;
            }

            // Each edge is rotated 90° to (-y, x) to get its normal. The square is projected onto
            // it through ProjectEQuad, which overwrites emin and emax.
            for (int i = 0; i < 4; i++)
            {
                Vector2 a;
                a.x = -Edges[i].y;
                a.y = Edges[i].x;
                ProjectAxis(a, out min, out max);
                ProjectEQuad(a, out emin, out emax);
                float f = 0.0f;
                if (min < emin)
                {
                    f = emin - max;
                }
                else
                {
                    f = min - emax;
                }

                if (f > 0.0f)
                {
                    return false;
                }
            }

            return true;
        }
    }

}
