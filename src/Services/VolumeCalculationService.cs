/*
 * Computes the volume of a Rhino object's geometry after checking that it is a closed solid, and
 * wraps the outcome in a VolumeResult. Every failure gives the same localized not-a-closed-solid
 * message: missing geometry, an open shape, a null result or an exception from Rhino. The object
 * overload only unwraps the geometry and hands it to the geometry overload.
 */
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;
using Resin3Calculator.Models;

namespace Resin3Calculator.Services
{
    /// <summary>
    /// Kapselt die Volumenberechnung.
    /// </summary>
    public static class VolumeCalculationService
    {
        /// <summary>
        /// Written as a property, so the text is looked up again on each failure rather than once.
        /// </summary>
        private static string NotAClosedSolidMessage => Loc.Get("message.notclosedsolid");

        /// <summary>
        /// Prüft, ob ein Objekt als abgeschlossener Volumenkörper zählt.
        /// Brep, Extrusion und SubD müssen Volumenkörper sein, Meshes
        /// geschlossen; alle übrigen Geometrien werden abgelehnt.
        /// </summary>
        public static bool IsClosedSolid(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Brep brep:
                    return brep.IsSolid;
                case Mesh mesh:
                    return mesh.IsClosed;
                // An extrusion is judged through the brep that ToBrep returns. If ToBrep returns
                // null, this case does not match and the default case rejects the extrusion.
                case Extrusion extrusion when extrusion.ToBrep() is { } extrudedBrep:
                    return extrudedBrep.IsSolid;
                case SubD subd:
                    return subd.IsSolid;
                default:
                    return false;
            }
        }

        public static VolumeResult Compute(RhinoObject rhinoObject)
        {
            if (rhinoObject?.Geometry is null)
            {
                return VolumeResult.Failure(NotAClosedSolidMessage);
            }

            return Compute(rhinoObject.Geometry);
        }

        public static VolumeResult Compute(GeometryBase geometry)
        {
            // The solid check runs before the mass computation, so open geometry never reaches
            // VolumeMassProperties.
            if (geometry is null || !IsClosedSolid(geometry))
            {
                return VolumeResult.Failure(NotAClosedSolidMessage);
            }

            try
            {
                // The volume is requested for a list that holds only this one geometry.
                VolumeMassProperties properties = VolumeMassProperties.Compute(
                    new List<GeometryBase> { geometry });

                if (properties is null)
                {
                    return VolumeResult.Failure(NotAClosedSolidMessage);
                }

                return VolumeResult.Success(properties.Volume);
            }
            catch
            {
                // Any exception from the mass computation is reported with the same message, so
                // callers cannot tell it apart from an open shape.
                return VolumeResult.Failure(NotAClosedSolidMessage);
            }
        }
    }
}
