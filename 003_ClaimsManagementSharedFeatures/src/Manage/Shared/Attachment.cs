/*
 * Attachment describes a named, typed blob that can be hidden, with its request time and an
 * optional generation time and size; it stays pending until a generation time is recorded.
 */
namespace ClaimsManagement.Shared.Features.Manage.Shared
{
    public class Attachment
    {
        public Attachment(string name, string blobIdentifier, string type, bool hidden, 
            DateTimeOffset requestedAt, DateTimeOffset? generatedAt, long? sizeInBytes = null)
        {
            Name = name;
            BlobIdentifier = blobIdentifier;
            Type = type;
            Hidden = hidden;
            SizeInBytes = sizeInBytes;
            RequestedAt = requestedAt;
            GeneratedAt = generatedAt;
        }

        public string Name { get; set; }
        public string BlobIdentifier { get; set; }
        public string Type { get; set; }
        public bool Hidden { get; set; }
        public long? SizeInBytes { get; set; }
        public DateTimeOffset RequestedAt { get; set; }
        public DateTimeOffset? GeneratedAt { get; set; }

        /// <summary>
        /// Returns true while GeneratedAt is null, for example when RequestedAt is set but no
        /// generation time is known yet.
        /// </summary>
        public bool IsPending()
        {
            return GeneratedAt == null;
        }
    }
}
