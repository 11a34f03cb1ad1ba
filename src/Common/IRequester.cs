/*
 * Collects key-value pairs through chainable Add calls, then sends them.
 */
namespace ZendeTo.Common
{
    public interface IRequester
    {
        IRequester Add(string key, string value);
        void Send();
    }
}
