using System.Windows;

namespace Ralrarix.GeoData.Storage.RTree
{
    /// <summary>
    /// Interface for visitors used in volume calculations.
    /// </summary>
    internal interface ISphericalVolume
    {
        /// <summary>
        /// Calculates the volume of the given volume for some dimension.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        double Calculate(Rect rect);
    }
}
