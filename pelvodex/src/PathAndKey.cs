/*
 * Immutable pair of a resource path and a key.
 */
namespace pelvodex
{
    public class PathAndKey
    {
        public string Path { get; private set; }
        public string Key { get; private set; }
        public PathAndKey(string path, string key) {
            Path = path;
            Key = key;
        }
        /// <summary>
        /// A missing key becomes an empty string, not null.
        /// </summary>
        public PathAndKey(string path) : this(path, "") { }
    }
}
