/*
 * Looks up licensed modules and options by name and checks whether a module is present.
 */
using System.Collections.Generic;

namespace Service.License
{
    public interface ILicense
    {
        ItemModule GetModule(string name);
        IList<ItemModule> GetModules();
        ItemOption GetOption(string name);
        IList<ItemOption> GetOptions();
        bool HasModule(string name);
    }
}
