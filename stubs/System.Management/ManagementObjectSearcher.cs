// A stand-in for Windows' WMI and the machine's graphics hardware, which these machines lack.
// A query's instances are read from <class>.tsv in the folder that WMI_STANDIN_DIR names: the
// first line holds the property names, tab-separated, each further line one instance, and an
// empty cell is an unset property.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Answers a WQL query with the instances of the class named in its FROM clause.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        /// <summary>
        /// Reads the class's instances; none when the folder or its file is absent.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var objects = new ManagementObjectCollection();
            var folder = Environment.GetEnvironmentVariable("WMI_STANDIN_DIR");
            var className = Regex.Match(_queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var path = Path.Combine(folder ?? "", className + ".tsv");
            if (folder == null || !File.Exists(path))
            {
                return objects;
            }
            var lines = File.ReadAllLines(path);
            var names = lines[0].Split('\t');
            for (var i = 1; i < lines.Length; i++)
            {
                var cells = lines[i].Split('\t');
                var instance = new ManagementBaseObject();
                for (var j = 0; j < names.Length; j++)
                {
                    var cell = j < cells.Length ? cells[j] : "";
                    instance.Properties[names[j]] = new PropertyData { Value = cell.Length == 0 ? null : cell };
                }
                objects.Add(instance);
            }
            return objects;
        }
    }

    /// <summary>
    /// The instances that a query found.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementBaseObject>
    {
    }

    /// <summary>
    /// One instance; its properties are looked up by name in any case.
    /// </summary>
    public class ManagementBaseObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One property of an instance; its value is null when unset.
    /// </summary>
    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
