/*
 * Turns a byte count into a short size text by dividing by 1024 until under 1024 or at TB.
 */
namespace SELNEDOR.Utils
{
    public static class FileLengthExtensions
    {
        /// <summary>
        /// 1536 gives "1.5 KB".
        /// </summary>
        public static string ToFileLengthString(this long length)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = length;
            int unit = 0;
            // The unit cap keeps huge sizes in TB, e.g. 2^50 bytes divides four times to 1024 and
            // gives "1024 TB".
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return $"{size:0.##} {units[unit]}";
        }
    }
}
