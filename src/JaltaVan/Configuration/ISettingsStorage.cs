/*
 * Declares a contract for reading and writing string settings grouped into named sections, and for
 * listing value and section names.
 */
using System.Collections.Generic;
using System.Security;

namespace JaltaVan.Configuration
{
    public interface ISettingsStorage
    {
        string GetValue(string SectionName, string ValueName, string DefaultValue);
        string SetValue(string SectionName, string ValueName, string newValue);
        IEnumerable<string> GetValueNames(string Section);        
        IEnumerable<string> GetSectionNames(string Section);
    }
}
