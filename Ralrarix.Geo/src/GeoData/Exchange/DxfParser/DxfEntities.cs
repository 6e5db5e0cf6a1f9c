/*
 * Holds the entities an Importer collects from the ENTITIES section, in file order; Importer.Load
 * clears the list before each read.
 */
using System.Collections.Generic;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// ENTITIES段中的图元集合
    /// </summary>
    public class DxfEntities
    {
        public List<DxfEntity> Entities = new List<DxfEntity>();
    }
}
