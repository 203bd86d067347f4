// Stand-in for Spring.NET (Spring.Core), which no registry here serves: only what the project calls.
// The running program's config section spring/objects holds <object id="..." type="Type, Assembly"/>;
// each object is created once, when the context is first asked for, and is returned by its id.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Spring.Context.Support
{
    public class ObjectsSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }

    public static class ContextRegistry
    {
        private static readonly object Sync = new object();
        private static IApplicationContext context;

        public static IApplicationContext GetContext()
        {
            lock (Sync)
            {
                if (context == null)
                {
                    context = new ConfigContext((XmlNode)ConfigurationManager.GetSection("spring/objects"));
                }
                return context;
            }
        }

        private class ConfigContext : IApplicationContext
        {
            private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

            public ConfigContext(XmlNode section)
            {
                foreach (XmlElement definition in section.SelectNodes("object"))
                {
                    Type type = Type.GetType(definition.GetAttribute("type"), true);
                    // Only id and type are read; property and constructor-arg elements, which
                    // Spring.NET applies, are ignored here.
                    objects[definition.GetAttribute("id")] = Activator.CreateInstance(type);
                }
            }

            public object GetObject(string name)
            {
                object found;
                if (!objects.TryGetValue(name, out found))
                {
                    throw new KeyNotFoundException("No object named '" + name + "' is defined.");
                }
                return found;
            }
        }
    }
}
