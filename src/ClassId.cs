/*
 * Mutable record of one class entry: name, id string, family, subfamily and module name. The
 * loaders key their dictionaries by the Id value.
 */
namespace Interrogator
{
    public class ClassId
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Family { get; set; }
        public string SubFamily { get; set; }
        public string ModuleName { get; set; }

        public ClassId(string name, string id, string family, string subfamily, string moduleName)
        {
            Name = name;
            Id = id;
            Family = family;
            SubFamily = subfamily;
            ModuleName = moduleName;
        }
    }
}
