/*
 * Defines the fixed banner strings that label each kind of exported structure. All of them share
 * the same leading text and differ only in the tag after it, so a reader can tell record kinds
 * apart by that tail alone.
 */
namespace BelveTor.Model.MemoryCore
{
    public class HeaderPrefixes
    {
        /// <summary>
        /// Declared static readonly rather than const, so code in other assemblies reads the value
        /// at run time instead of compiling in its own copy.
        /// </summary>
        public static readonly string HEADER_PREFIX_STANDARD_EXPORT = "BANNER:VP006: STDEXPORT";
        public static readonly string HEADER_PREFIX_STANDARD_IMPORT = "BANNER:VP006: STDIMPORT";
        public static readonly string HEADER_PREFIX_MEMORY_BLOCK_LARGE = "BANNER:VP006: MB.LARGE";
        public static readonly string HEADER_PREFIX_BLOCK_INDEXER = "BANNER:VP006: BLK.INDXR";
        public static readonly string HEADER_PREFIX_INSTANCE_MAP_GROUP = "BANNER:VP006: INS.MP.GR";
        public static readonly string HEADER_PREFIX_INSTANCE_MAP = "BANNER:VP006: INS.MAP";
        public static readonly string HEADER_PREFIX_CAPTURED_INSPECTION = "BANNER:VP006: CAPT.INSP";
        public static readonly string HEADER_PREFIX_INSPECTION_DEFINITION = "BANNER:VP006: INSP.DEFN";
        public static readonly string HEADER_PREFIX_SYSTEM_LOG_DEFINITION = "BANNER:VP006: SYS.LOG";
        public static readonly string HEADER_PREFIX_DEVICE_SETTINGS = "BANNER:VP006: DEV.SET";
        public static readonly string HEADER_PREFIX_TRANSFORM_SETTINGS = "BANNER:VP006: TRANSFORM HEADER"; //NextGen
        
    }
}
