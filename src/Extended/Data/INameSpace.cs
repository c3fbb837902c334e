/*
 * Contract for a name set that cleans, checks and generates unique names.
 */
using System.Collections.Generic;

namespace Extended.Data
{
    public interface INameSpace
    {
        ICollection<string> Names { get; }
        string CleanName(string name);
        bool ContainsName(string name);
        string CreateName();
        string CreateName(string baseName);
    }
}
