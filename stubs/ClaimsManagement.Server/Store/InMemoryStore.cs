// Stands in for the backend's database connection: one lock around the in-memory StoreData, loaded from seed.json.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ClaimsManagement.Server.Store;

/// <summary>
/// Thread-safe access to StoreData: every Read and Write runs under one lock, so an endpoint does
/// its whole lookup-check-change inside one call. Map entities to wire types inside the call too.
/// </summary>
public sealed class InMemoryStore
{
    private readonly object _gate = new();
    private readonly StoreData _data;

    public InMemoryStore(StoreData data)
        => _data = data;

    /// <summary>Raised (outside the lock) for each notification a Write appended; the hub pusher listens.</summary>
    public event Action<NotificationEntity>? NotificationAdded;

    /// <summary>Options for seed.json: web defaults, comments allowed, enums as names or numbers.</summary>
    public static readonly JsonSerializerOptions SeedJsonOptions = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static InMemoryStore FromSeedFile(string path)
    {
        using var stream = File.OpenRead(path);
        var data = JsonSerializer.Deserialize<StoreData>(stream, SeedJsonOptions)
            ?? throw new InvalidOperationException($"Seed file {path} is empty");
        return new InMemoryStore(data);
    }

    public T Read<T>(Func<StoreData, T> query)
    {
        lock (_gate)
        {
            return query(_data);
        }
    }

    public T Write<T>(Func<StoreData, T> change)
    {
        T result;
        List<NotificationEntity> added;
        lock (_gate)
        {
            var before = _data.Notifications.Count;
            result = change(_data);
            added = _data.Notifications.Skip(before).ToList();
        }

        foreach (var notification in added)
        {
            NotificationAdded?.Invoke(notification);
        }

        return result;
    }

    public void Write(Action<StoreData> change)
        => Write(data =>
        {
            change(data);
            return true;
        });
}
