/*
 * Holds the material names written to bimmaterials.xz.
 */
using System.Collections.Generic;

namespace BelviTec
{
    class BimMaterialConfig
    {
        /// <summary>
        /// Order follows the scene's material list, so index i is the name of material i.
        /// </summary>
        public List<string> Names;
    }
}
