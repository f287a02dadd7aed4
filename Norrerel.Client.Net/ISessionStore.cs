/*
 * String key-value store contract: read, write and remove a value by key.
 */
namespace Norrerel.Client.Net
{
    public interface ISessionStore
    {
        string Get(string key);
        void Set(string key, string value);
        void Remove(string key);
    }
}
