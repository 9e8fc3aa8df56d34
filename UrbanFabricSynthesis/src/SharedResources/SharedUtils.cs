// What the plug-in's components and assembly infos share: the plug-in's identity, the component metadata
// (ComponentInfo.xml beside the plug-in dll) and the resolver for assemblies shipped beside the plug-in.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SharedResources
{
    public static class SharedUtils
    {
        public const string AssemblyName = "UrbanFabricSynthesis";
        public const string AssemblyDescription = "Synthesis and analysis of urban fabric: street networks, blocks, parcels, buildings, street graph measures, statistics through R and water networks.";
        public const string AssemblyAuthors = "Example Studio";
        public const string AssemblyContacts = "";
        public static readonly Guid AssemblyGuid = new Guid("f97f73ab-753a-482f-bef6-04ecf9a802eb");
        public static Bitmap AssemblyIcon => new Bitmap(24, 24);
        public static string TimeVersion => File.GetLastWriteTime(Dll).ToString("yyyy.MM.dd.HHmm");

        // CodeBase, not Location: a shadow-copied plug-in still finds the files beside the original.
        static string Dll => new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        static string Folder => Path.GetDirectoryName(Dll);
        static XElement components;

        public static XElement getXML(string group, string id)
        {
            components = components ?? XElement.Load(Path.Combine(Folder, "ComponentInfo.xml"));
            return components.Elements("component").FirstOrDefault(c => (string)c.Attribute("group") == group && (string)c.Attribute("id") == id);
        }

        public static Assembly resolve(object sender, ResolveEventArgs args)
        {
            string file = Path.Combine(Folder, new System.Reflection.AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
