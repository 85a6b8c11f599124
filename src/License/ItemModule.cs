using System;

namespace Service.License
{
    /// <summary>
    /// A licensed module, valid until DateTime; MinValue reads as expired, MaxValue as unlimited.
    /// </summary>
    public class ItemModule
    {
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
    }
}
