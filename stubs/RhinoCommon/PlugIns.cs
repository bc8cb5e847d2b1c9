// Stand-in for Rhino (RhinoCommon): plug-ins and their loading, as the Rhino host does it.
using System;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
    public enum PlugInLoadTime
    {
        AtStartup = 1,
        WhenNeeded = 2,
    }

    public abstract class PlugIn
    {
        /// <summary>The plug-in whose commands are being created; Command reads it in its constructor.</summary>
        internal static PlugIn Loading;

        protected PlugIn()
        {
            Settings = PersistentSettings.ForPlugIn(GetType().Assembly.GetName().Name);
        }

        public PersistentSettings Settings { get; }

        public virtual PlugInLoadTime LoadTime => PlugInLoadTime.WhenNeeded;

        /// <summary>
        /// Loads a plug-in assembly as Rhino does: creates its PlugIn subclass, then each public
        /// command with <see cref="Command.PlugIn"/> already set while its constructor runs.
        /// </summary>
        internal static PlugIn Load(Assembly assembly)
        {
            Type[] types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToArray();
            PlugIn plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => typeof(PlugIn).IsAssignableFrom(t)));
            Loading = plugIn;
            try
            {
                foreach (Type type in types.Where(t => typeof(Command).IsAssignableFrom(t)))
                {
                    RhinoApp.RegisteredCommands.Add((Command)Activator.CreateInstance(type));
                }
            }
            finally
            {
                Loading = null;
            }

            return plugIn;
        }
    }
}
