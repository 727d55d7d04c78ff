/*
 * File holds a file name, an optional byte count and a hidden flag, which defaults to false.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public class File
    {
        public File(string name, long? bytes, bool hidden = false)
        {
            Name = name;
            Bytes = bytes;
            Hidden = hidden;
        }

        public string Name { get; set; }
        public long? Bytes { get; set; }
        public bool Hidden { get; set; }
    }
}
