// Stand-in for the host's DCFilter library: CleanPathNL returns a path cleaned for a file
// operation, with line breaks and ".." steps removed and the rest unchanged.
namespace DCFilter
{
    public static class DCFilter
    {
        public static string CleanPathNL(string path)
        {
            if (path == null) return path;
            return path.Replace("\r", "").Replace("\n", "").Replace(@"..\", "").Replace("../", "");
        }
    }
}
