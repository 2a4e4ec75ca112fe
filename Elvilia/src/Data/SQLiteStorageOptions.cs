namespace Elvilia.Data {
    /// <summary>
    /// The description of the storage options allow you to set variouse add tunnings to your cache.
    /// 
    /// Caching parameters:
    /// ---------------
    /// CacheSize: In memory pages that SQLite will cache before flushing to disk.
    ///
    /// MemoryMappedIO: Enables accessing the disk directly as if the entire file were loaded into memory.
    /// This can yield a performance bonus as file content be quickly accessed directly by SQLite code through memcpy.
    /// </summary>
    public class SQLiteStorageOptions {
        /// <summary>
        /// Defaults apply when no factory method is used: memory mapped IO on and 500 cached pages.
        /// </summary>
        bool m_useMemoryMappedIO = true;
        int m_cacheSize = 500;

        /// <summary>
        /// These three fields are coupled through the setters below, so the order in which
        /// properties are assigned matters.
        /// </summary>
        bool m_allowDuplicatedKeys;
        int m_maximumItemsPerKeys;
        bool m_overwriteSimilarItems;

        public bool AllowDuplicatedKeys {
            get { return m_allowDuplicatedKeys; }
            set {
                // Turning duplicates off forces one item per key and disables overwriting of
                // similar items, so a later read sees a consistent unique-key setup.
                if (!value) {
                    m_maximumItemsPerKeys = 1;
                    m_overwriteSimilarItems = false;
                }
                m_allowDuplicatedKeys = value;
            }
        }

        public int MaximumItemsPerKeys {
            get { return m_maximumItemsPerKeys; }
            set {
                // Any value other than 1 turns duplicates on, including -1 and 0; only 1 means
                // unique keys.
                m_maximumItemsPerKeys = value;
                m_allowDuplicatedKeys = (value != 1);
            }
        }

        public bool OverwriteSimilarItems {
            get { return m_overwriteSimilarItems; }
            set { m_overwriteSimilarItems = value; }
        }

        /// <summary>
        /// Enabled memory mapped IO.
        /// </summary>
        public bool UseMemoryMappedIO {
            get { return m_useMemoryMappedIO; }
            set { m_useMemoryMappedIO = value; }
        }

        /// <summary>
        /// Sets the amount of pages in memory SQLite should cache before flushing to disk.
        /// </summary>
        public int CacheSize {
            get { return m_cacheSize; }
            set { m_cacheSize = value; }
        }
        /// <summary>
        /// Ensure that the key only contains a single item.
        /// Inserting an item with the same key will automatically replace all previous ones.
        /// </summary>
        public static SQLiteStorageOptions UniqueKeys() {
            return new SQLiteStorageOptions { AllowDuplicatedKeys = false };
        }
        /// <summary>
        /// Item insertion and retrieval are sorted based on their insertion dates.
        /// </summary>
        public static SQLiteStorageOptions KeepItemsHistory() {
            // MaximumItemsPerKeys is assigned after AllowDuplicatedKeys, and -1 re-derives
            // AllowDuplicatedKeys as true anyway.
            return new SQLiteStorageOptions {
                AllowDuplicatedKeys = true,
                MaximumItemsPerKeys = -1,
                OverwriteSimilarItems = false
            };
        }
        /// <summary>
        /// For each key only store unique items, based on their serialized value. 
        /// It is possible to set a limit of how many items you want to store for each key.
        /// </summary>
        public static SQLiteStorageOptions KeepUniqueItems(int maxItemsPerKeys = -1) {
            // With the default of -1 duplicates stay enabled; passing 1 turns AllowDuplicatedKeys
            // back off even though it was set to true just above.
            return new SQLiteStorageOptions {
                AllowDuplicatedKeys = true,
                MaximumItemsPerKeys = maxItemsPerKeys,
                OverwriteSimilarItems = true,
            };
        }


    }
}
