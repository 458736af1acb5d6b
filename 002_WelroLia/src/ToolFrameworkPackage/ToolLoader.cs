/*
 * Keeps the loaded tools, each in a context that holds its staging and run state. Tools come
 * either as objects or from the assemblies found in a list of folders, where every public class
 * that implements ITool and has a parameterless constructor is created once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ToolFrameworkPackage
{
    public class ToolLoader
    {
        public Dictionary<Guid, IToolContext> ToolContextDictionary { get; } = new Dictionary<Guid, IToolContext>();

        internal ToolContext Context(Guid id)
        {
            lock (ToolContextDictionary)
            {
                return ToolContextDictionary.TryGetValue(id, out var context) ? (ToolContext)context : null;
            }
        }

        internal List<ToolContext> Contexts()
        {
            lock (ToolContextDictionary)
            {
                return ToolContextDictionary.Values.Cast<ToolContext>().ToList();
            }
        }

        /// <summary>
        /// Adds each tool not loaded yet; a tool already known by its Id keeps its context.
        /// </summary>
        public Task Load(IEnumerable<ITool> tools)
        {
            return Task.Run(() =>
            {
                lock (ToolContextDictionary)
                {
                    foreach (var tool in tools.Where(t => t != null && !ToolContextDictionary.ContainsKey(t.Id)))
                    {
                        ToolContextDictionary[tool.Id] = new ToolContext(tool);
                    }
                }
            });
        }

        /// <summary>
        /// Loads the tools of every assembly (*.dll) in the folders that exist.
        /// </summary>
        public Task Load(IEnumerable<string> searchPaths)
        {
            var tools = new List<ITool>();
            foreach (var path in (searchPaths ?? Enumerable.Empty<string>()).Where(Directory.Exists))
            {
                foreach (var file in Directory.GetFiles(path, "*.dll"))
                {
                    var types = Assembly.LoadFrom(file).GetExportedTypes()
                        .Where(t => typeof(ITool).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
                    tools.AddRange(types.Select(t => (ITool)Activator.CreateInstance(t)));
                }
            }
            return Load(tools);
        }

        public void UnInstall()
        {
            lock (ToolContextDictionary)
            {
                ToolContextDictionary.Clear();
            }
        }
    }

    internal class ToolContext : IToolContext
    {
        public ToolContext(ITool tool)
        {
            Tool = tool;
        }

        public ITool Tool { get; }
        public bool Staged { get; set; }
        public State State { get; set; } = State.ReadyToInstall;
        public int PercentComplete { get; set; }
    }
}
