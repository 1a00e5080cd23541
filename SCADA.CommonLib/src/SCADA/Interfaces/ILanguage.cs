/*
 * Contract that maps a string key to its text; implementations supply the lookup.
 */
namespace SCADA.Interfaces
{
    public interface ILanguage
    {
        string GetStringByKey(string key);
    }
}
