using System;

namespace JiwaTransactionProcessor.Config
{
    /// <summary>
    /// Marks a property that IniFileLight.Populate and WriteBack map to a key. An empty Name uses
    /// the property name, and DefaultValue is taken when the key is missing or does not parse.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IniAttribute : Attribute
    {
        public string Name { get; set; }
        public object DefaultValue { get; set; }
    }
}
