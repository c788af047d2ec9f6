/*
 * Looks up the lifetime ID of an instance group by its index, trying the first indexer and then
 * the second; a missing indexer or group is skipped, and 0 means no ID was found.
 */
namespace BelveTor.Model.MemoryCore
{
    public class InstanceLifeTimeIDFinder
    {
        private readonly BlockIndexer _Indexer1;
        private readonly BlockIndexer _Indexer2;


        public InstanceLifeTimeIDFinder(BlockIndexer indexer1, BlockIndexer indexer2)
        {
            _Indexer1 = indexer1;
            _Indexer2 = indexer2;
        }


        public ushort FindByInstanceIndex(ushort instanceIndex)
        {
            ushort lifeTimeID = 0;

            if (_Indexer1 != null)
            {
                InstanceGroup ig = _Indexer1.InstanceMap.LookupInstanceGroup(instanceIndex);
                if (ig != null) lifeTimeID = ig.InstanceLifeTimeID;
            }

            if (_Indexer2 != null)
            {
                InstanceGroup ig = _Indexer2.InstanceMap.LookupInstanceGroup(instanceIndex);
                // The second indexer only fills in the ID when the first gave 0, either because it
                // had no such group or because its group's ID was 0.
                if (ig != null && lifeTimeID == 0) lifeTimeID = ig.InstanceLifeTimeID;
            }

            return lifeTimeID;
        }
    }
}
