/*
 * Reads and writes string values addressed by section and key, with a separate Save call.
 */
namespace JiwaTransactionProcessor.Config
{
    public interface IKeyValueStoreProvider
    {
        string ReadValue(string section, string key);

        void WriteValue(string section, string key, string value);

        void Save();
    }
}
