/*
 * GenerateCurve turns a polyline into a smooth curve through every input point, using cubic
 * Hermite segments whose tangents come from neighbouring points.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class HermiteCurve
    {
        /// <summary>
        /// With fewer than three points, outPoints is replaced by a copy of the input. Otherwise
        /// points are appended to the caller's existing list, which is not cleared. n points give 1
        /// + (n-1)*subdivisions outputs, e.g. 4 points and 5 subdivisions give 16.
        /// </summary>
        public static void GenerateCurve(List<Vector2> inPoints, int subdivisions, ref List<Vector2> outPoints) {
            if (inPoints.Count < 3) {
                outPoints = new List<Vector2>(inPoints);
                return;
            }

            outPoints.Add(inPoints[0]);

            for (int i = 0; i < inPoints.Count - 1; i++) {
                for (int j = 1; j <= subdivisions; j++) {
                    // s runs from 1/subdivisions up to 1, so each segment ends exactly on p2. The
                    // segment start is already present, from the first point or from the previous
                    // segment.
                    float s = (float)j / subdivisions;

                    Vector2 p1 = inPoints[i];
                    Vector2 p2 = inPoints[i+1];
                    Vector2 m1;
                    // The tangent is half the difference between the neighbours on either side. At
                    // the first and last points, it is half the one-sided difference instead.
                    if (i == 0)
                        m1 = (inPoints[1] - inPoints[0]) * 0.5f;
                    else
                        m1 = (inPoints[i + 1] - inPoints[i - 1]) * 0.5f;
                    
                    Vector2 m2;
                    if (i + 2 == inPoints.Count)
                        m2 = (inPoints[inPoints.Count - 1] - inPoints[inPoints.Count - 2]) * 0.5f;
                    else
                        m2 = (inPoints[i + 2] - inPoints[i]) * 0.5f;

                    Vector2 p = Vector2.Hermite(p1, m1, p2, m2, s);
                    outPoints.Add(p);
                }
            }
        }
    }
}
