/*
 * Holds a parsed license as lists of devices, modules and options, and looks modules and options
 * up by name. Lookups use exact, case-sensitive string equality and return the first match or
 * null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Service.License
{
    public class LicenseObject : ILicense
    {
        public IList<ItemDevice> Devices { get; set; }
        public IList<ItemModule> Modules { get; set; }
        public IList<ItemOption> Options { get; set; }

        public ItemModule GetModule(string name)
        {
            return Modules.Where(x => x.Name == name).FirstOrDefault();
        }

        public IList<ItemModule> GetModules()
        {
            return Modules;
        }

        public ItemOption GetOption(string name)
        {
            return Options.Where(x => x.Name == name)
                .FirstOrDefault();
        }

        public IList<ItemOption> GetOptions()
        {
            return Options;
        }

        /// <summary>
        /// True exactly when GetModule with the same name would find a module.
        /// </summary>
        public  bool HasModule(string name)
        {
            return Modules.Any(x => x.Name == name);
        }
    }
}
