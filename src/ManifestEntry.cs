/*
 * One file record: path, size, SHA-256 and OnlyIfMissing flag.
 */
namespace MuLauncher
{
    sealed class ManifestEntry
    {
        public string Path;
        public long Size;
        public string Sha256;
        public bool OnlyIfMissing;
    }
}
