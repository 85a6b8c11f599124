using System;
using System.Linq;
using System.Xml.Linq;

namespace Service.License
{
    /// <summary>
    /// Reads license.xml: a License root with Device, Module (Name, DateTime) and Option (Name,
    /// Value) elements. A missing or malformed file throws.
    /// </summary>
    public class LicenseReader
    {
        private readonly string _path;

        public LicenseReader(string path)
        {
            _path = path;
        }

        public LicenseObject GetLicense()
        {
            XElement root = XDocument.Load(_path).Root;

            return new LicenseObject
            {
                Devices = root.Elements("Device").Select(x => new ItemDevice { Name = (string)x.Attribute("Name") }).ToList(),
                Modules = root.Elements("Module").Select(x => new ItemModule { Name = (string)x.Attribute("Name"), DateTime = (DateTime)x.Attribute("DateTime") }).ToList(),
                Options = root.Elements("Option").Select(x => new ItemOption { Name = (string)x.Attribute("Name"), Value = (string)x.Attribute("Value") }).ToList()
            };
        }
    }
}
