/*
 * Batch factory for channels; it adds a single Steam Workshop channel to the given collection.
 */
using FrameworkNs;
using ModFrameworkNs;
using ProjectSchoolNs.ChannelNs.SteamNs.ModNs;
using System.Collections.Generic;

namespace ProjectSchoolNs.ModNs
{
    public class ModChannelFactory : IBatchFactory<IChannel>
    {
        public void CreateProducts(ICollection<IChannel> products)
        {
            products.Add(new SteamWorkshopChannel());
        }
    }
}
