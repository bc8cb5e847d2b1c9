// Stand-in for Rhino (RhinoCommon): the enclosed volume of closed geometry, which Rhino3dm
// does not compute, by the divergence theorem: V = 1/3 of the surface integral of p·n.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public sealed class VolumeMassProperties
    {
        private const int TrimSegments = 64;
        private const int SpanSteps = 16;

        /// <summary>Three-point Gauss-Legendre nodes and weights on [0, 1].</summary>
        private static readonly (double T, double W)[] Gauss =
        {
            (0.5 - 0.3872983346207417, 5.0 / 18.0),
            (0.5, 8.0 / 18.0),
            (0.5 + 0.3872983346207417, 5.0 / 18.0),
        };

        private VolumeMassProperties(double volume)
        {
            Volume = volume;
        }

        public double Volume { get; }

        /// <summary>The total volume, or null when any item is not a Brep, Extrusion, Mesh or SubD.</summary>
        public static VolumeMassProperties Compute(IEnumerable<GeometryBase> geometry)
        {
            double total = 0;
            foreach (GeometryBase item in geometry)
            {
                double? volume = item switch
                {
                    Mesh mesh => MeshVolume(mesh),
                    Brep brep => BrepVolume(brep),
                    Extrusion extrusion when extrusion.ToBrep(true) is { } brep => BrepVolume(brep),
                    SubD subd => SubDVolume(subd),
                    _ => null,
                };
                if (volume == null)
                {
                    return null;
                }

                total += volume.Value;
            }

            return new VolumeMassProperties(total);
        }

        /// <summary>Exact for a closed mesh: the signed tetrahedra from the origin to each face.</summary>
        private static double MeshVolume(Mesh mesh)
        {
            double sum = 0;
            foreach (MeshFace face in mesh.Faces)
            {
                sum += Tetrahedron(mesh, face.A, face.B, face.C);
                if (face.IsQuad)
                {
                    sum += Tetrahedron(mesh, face.A, face.C, face.D);
                }
            }

            return sum / 6.0;
        }

        private static double Tetrahedron(Mesh mesh, int a, int b, int c) =>
            Vector(mesh.Vertices[a]) * Vector3d.CrossProduct(Vector(mesh.Vertices[b]), Vector(mesh.Vertices[c]));

        private static Vector3d Vector(Point3f p) => new Vector3d(p.X, p.Y, p.Z);

        /// <summary>
        /// Each face's integral of f = p·(Su×Sv) over its trimmed parameter domain, turned by Green's
        /// theorem into a line integral over its trim loops (sampled into polygons) of
        /// G(u, v) = ∫ f(s, v) ds from the domain's start to u.
        /// </summary>
        private static double BrepVolume(Brep brep)
        {
            double sum = 0;
            foreach (BrepFace face in brep.Faces)
            {
                double sign = face.OrientationIsReversed ? -1.0 : 1.0;
                double u0 = face.Domain(0).Min;
                foreach (BrepLoop loop in face.Loops)
                {
                    foreach (BrepTrim trim in loop.Trims)
                    {
                        Interval domain = trim.Domain;
                        Point3d previous = trim.PointAt(domain.Min);
                        for (int i = 1; i <= TrimSegments; i++)
                        {
                            Point3d next = trim.PointAt(domain.ParameterAt(i / (double)TrimSegments));
                            double dv = next.Y - previous.Y;
                            foreach ((double t, double w) in dv == 0 ? System.Array.Empty<(double, double)>() : Gauss)
                            {
                                double u = previous.X + t * (next.X - previous.X);
                                sum += sign * w * dv * IntegrateAlongU(face, u0, u, previous.Y + t * dv);
                            }

                            previous = next;
                        }
                    }
                }
            }

            return sum / 3.0;
        }

        private static double IntegrateAlongU(Surface surface, double u0, double u1, double v)
        {
            double step = (u1 - u0) / SpanSteps;
            double sum = 0;
            for (int i = 0; i < SpanSteps; i++)
            {
                foreach ((double t, double w) in Gauss)
                {
                    surface.Evaluate(u0 + (i + t) * step, v, 1, out Point3d point, out Vector3d[] derivatives);
                    sum += w * step * (new Vector3d(point) * Vector3d.CrossProduct(derivatives[0], derivatives[1]));
                }
            }

            return sum;
        }

        /// <summary>The control net of a copy subdivided three times, which lies close to the limit surface.</summary>
        private static double? SubDVolume(SubD subd)
        {
            SubD copy = (SubD)subd.Duplicate();
            copy.Subdivide(3);
            Mesh mesh = Mesh.CreateFromSubDControlNet(copy);
            return mesh == null ? null : MeshVolume(mesh);
        }
    }

    public static class ExtrusionExtensions
    {
        /// <summary>RhinoCommon's Extrusion.ToBrep(), which Rhino3dm has only with its argument.</summary>
        public static Brep ToBrep(this Extrusion extrusion) => extrusion.ToBrep(false);
    }
}
