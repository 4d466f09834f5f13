// Stand-in for the LanroLia platform framework: description of a platform component.
namespace LanroLia.Common.ComponentModel
{
    /// <summary>
    /// Identity of a platform component.
    /// </summary>
    public class ComponentInfo
    {
        public ComponentInfo(string uid, string type, string name, string description)
        {
            Uid = uid;
            Type = type;
            Name = name;
            Description = description;
        }

        public ComponentInfo(string uid, string name, string description, string type, bool isSystem)
            : this(uid, type, name, description)
        {
        }

        public string Uid { get; }
        public string Type { get; }
        public string Name { get; }
        public string Description { get; }
    }
}
