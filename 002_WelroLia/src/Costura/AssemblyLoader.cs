/*
 * Resolves assemblies the runtime cannot find on disk by serving them from resources embedded in
 * the executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's
 * AssemblyResolve event. Each request is then answered, in order, by a negative cache of names
 * that already failed, by an already loaded assembly with the same name and culture, or by an
 * embedded image found through assemblyNames and inflated when its resource name ends in
 * ".compressed". The static constructor fills both tables before any member runs, and all state is
 * static and shared across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards every read and write of nullCache, because AssemblyResolve can be raised on
        /// several threads at once and Dictionary does not support concurrent writers.
        /// </summary>
        private static readonly object nullCacheLock = new object();
        /// <summary>
        /// Records full requested names (e.Name, including version and culture) that resolved to
        /// nothing. Only the presence of a key is consulted, and the stored value is always true.
        /// No entry is removed, so a failed name stays failed for the life of the domain.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercase short assembly name, prefixed with the culture name for satellite
        /// assemblies, to the manifest resource holding its image; only the static constructor
        /// fills it.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames but points at symbol resources; only some assemblies
        /// have an entry, and those without one load with no symbols.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Stays 0 until Attach first runs, then becomes 1; it is changed only through
        /// Interlocked.Exchange, so concurrent Attach calls agree on which one subscribes.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Turns a null culture into the empty string, so that a name with no culture and one with
        /// the invariant culture (whose Name is empty) compare as equal.
        /// </summary>
        static string CultureToString(System.Globalization.CultureInfo culture)
        {
            if (culture == null) return "";
            return culture.Name;
        }

        /// <summary>
        /// Returns the first assembly already loaded in the current domain whose simple name and
        /// culture match the request, ignoring case. Version and public key token are not compared,
        /// so a request for version 2.0 of a library is satisfied by a loaded 1.0 copy with the
        /// same name. Returns null when nothing matches.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies source to destination in chunks of up to 81920 bytes until Read signals end of
        /// stream by returning 0.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;
            // Writes only the count that Read returned, since a read may fill less than the whole
            // buffer, especially from a decompressing stream.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

         /// <summary>
         /// Opens the named manifest resource. Names ending in ".compressed" are Deflate-inflated
         /// in full into a MemoryStream; any other name is returned as the raw resource stream,
         /// which is null when the executing assembly has no such resource.
         /// </summary>
         static Stream LoadStream(string fullname)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

            if (fullname.EndsWith(".compressed"))
            {
                // The resource and Deflate streams are disposed on leaving this block, but the
                // MemoryStream is returned undisposed and becomes the caller's to dispose.
                using (var arrStream = thisAssembly.GetManifestResourceStream(fullname))
                using (var decompress = new DeflateStream(arrStream, CompressionMode.Decompress))
                {
                    var ms = new MemoryStream();
                    CopyTo(decompress, ms);
                    // Rewinds after the copy so the caller reads from the first byte; otherwise
                    // the position would sit at the end, and ReadStream would read no bytes and
                    // return a zero-filled buffer.
                    ms.Position = 0;
                    return ms;
                }
            }

            return thisAssembly.GetManifestResourceStream(fullname);
        }

        /// <summary>
        /// Looks the name up in the given table and opens the mapped resource; returns null when
        /// the table has no entry, which callers treat as not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Allocates a buffer of stream.Length bytes and fills it with a single Read, so the stream
        /// must report its length; the MemoryStream from the compressed path does.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Builds the lookup key from the request, then reads the embedded image and, when
        /// symbolNames has the same key, its symbols, and loads both from memory. The parameters
        /// share names with the static tables, and ResolveAssembly passes those tables in. Returns
        /// null when assemblyNames has no entry for the key.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Table keys are lowercase, so a request for "Newtonsoft.Json" becomes the key
            // "newtonsoft.json".
            var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();

            // Only a non-empty culture adds a prefix: a satellite request for "Foo.resources" with
            // culture "fr" becomes the key "fr.foo.resources", while a neutral request keeps the
            // bare short name. The culture part is not lowercased.
            if ((requestedAssemblyName.CultureInfo != null) && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyShortName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyShortName);
            }

            byte[] assemblyData;

            // A using statement accepts a null stream, so the null check inside is what reports a
            // missing entry.
            using (var stream = LoadStream(assemblyNames, assemblyShortName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; a missing entry falls through to loading the image alone.
            using (var stream = LoadStream(symbolNames, assemblyShortName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    // Loading with the symbol bytes gives the in-memory assembly its debugging
                    // symbols.
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Handler for AppDomain.AssemblyResolve; returns the assembly to use, or null to let the
        /// load fail as usual. The checks run cheapest first: negative cache, then loaded
        /// assemblies, then embedded resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The lock covers only the dictionary lookup, not the slower resolution below, so two
            // threads asking for the same missing name can both reach the embedded lookup before
            // either records the failure.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            // Parses e.Name into an AssemblyName so that simple name, culture and flags can be
            // examined separately.
            var name = new AssemblyName(e.Name);

            // An assembly already in the domain wins over the embedded copy, which keeps later
            // requests from loading a second copy with the same name.
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }
            
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                // Records the failure before any fallback load, so a nested AssemblyResolve raised
                // by Assembly.Load below for the same name returns null at once instead of
                // recursing.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // This is exact equality: the fallback runs only when Retargetable is the sole
                // flag set, and it passes the name to the runtime's normal load path.
                if (name.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(name);
                }
            }

            // Null here means that no loaded, embedded or retargeted assembly was found.
            return assembly;
        }

        /// <summary>
        /// Subscribes ResolveAssembly at most once per domain.
        /// </summary>
        public static void Attach()
        {
            // Exchange stores 1 and returns the prior value, so only the first caller sees 0 and
            // goes on to subscribe; every later or concurrent caller returns here, which keeps the
            // handler from being added twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Runs before the first access to any member of the class, so both tables are filled
        /// before Attach or ResolveAssembly can use them. Add throws on a repeated key, which would
        /// make the type fail to initialise and leave every member unusable.
        /// </summary>
        static AssemblyLoader()
        {
            // Each value is the key with a "costura." prefix and a ".dll.compressed" suffix, so
            // every image listed here goes through the Deflate path in LoadStream.
            assemblyNames.Add("aforge", "costura.aforge.dll.compressed");
            assemblyNames.Add("aforge.video.directshow", "costura.aforge.video.directshow.dll.compressed");
            assemblyNames.Add("aforge.video", "costura.aforge.video.dll.compressed");
            assemblyNames.Add("antixsslibrary", "costura.antixsslibrary.dll.compressed");
            assemblyNames.Add("csvhelper", "costura.csvhelper.dll.compressed");
            assemblyNames.Add("desktopbridge.helpers", "costura.desktopbridge.helpers.dll.compressed");
            assemblyNames.Add("hp.ocf.statedata", "costura.hp.ocf.statedata.dll.compressed");
            assemblyNames.Add("hpi.abstractions.caslinstaller", "costura.hpi.abstractions.caslinstaller.dll.compressed");
            // A symbol entry follows its assembly entry under the same key and points at the
            // matching ".pdb.compressed" resource.
            symbolNames.Add("hpi.abstractions.caslinstaller", "costura.hpi.abstractions.caslinstaller.pdb.compressed");
            assemblyNames.Add("hpi.caslinstaller", "costura.hpi.caslinstaller.dll.compressed");
            symbolNames.Add("hpi.caslinstaller", "costura.hpi.caslinstaller.pdb.compressed");
            assemblyNames.Add("hpi.framework", "costura.hpi.framework.dll.compressed");
            symbolNames.Add("hpi.framework", "costura.hpi.framework.pdb.compressed");
            assemblyNames.Add("hpi.frameworkabstractions", "costura.hpi.frameworkabstractions.dll.compressed");
            symbolNames.Add("hpi.frameworkabstractions", "costura.hpi.frameworkabstractions.pdb.compressed");
            assemblyNames.Add("hpi.logger.abstractions", "costura.hpi.logger.abstractions.dll.compressed");
            symbolNames.Add("hpi.logger.abstractions", "costura.hpi.logger.abstractions.pdb.compressed");
            assemblyNames.Add("hpi.loggers", "costura.hpi.loggers.dll.compressed");
            symbolNames.Add("hpi.loggers", "costura.hpi.loggers.pdb.compressed");
            assemblyNames.Add("hpi.system", "costura.hpi.system.dll.compressed");
            symbolNames.Add("hpi.system", "costura.hpi.system.pdb.compressed");
            assemblyNames.Add("hpi.systemabstractions", "costura.hpi.systemabstractions.dll.compressed");
            symbolNames.Add("hpi.systemabstractions", "costura.hpi.systemabstractions.pdb.compressed");
            assemblyNames.Add("hpi.tool.abstractions", "costura.hpi.tool.abstractions.dll.compressed");
            symbolNames.Add("hpi.tool.abstractions", "costura.hpi.tool.abstractions.pdb.compressed");
            assemblyNames.Add("hpi.tools", "costura.hpi.tools.dll.compressed");
            symbolNames.Add("hpi.tools", "costura.hpi.tools.pdb.compressed");
            assemblyNames.Add("hpi.warrantygenerator", "costura.hpi.warrantygenerator.dll.compressed");
            symbolNames.Add("hpi.warrantygenerator", "costura.hpi.warrantygenerator.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.acpowercheckcentennial", "costura.hpi.wrappers.acpowercheckcentennial.dll.compressed");
            symbolNames.Add("hpi.wrappers.acpowercheckcentennial", "costura.hpi.wrappers.acpowercheckcentennial.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.audiotonetest", "costura.hpi.wrappers.audiotonetest.dll.compressed");
            symbolNames.Add("hpi.wrappers.audiotonetest", "costura.hpi.wrappers.audiotonetest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.batterylogictest", "costura.hpi.wrappers.batterylogictest.dll.compressed");
            symbolNames.Add("hpi.wrappers.batterylogictest", "costura.hpi.wrappers.batterylogictest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.batterystatustest", "costura.hpi.wrappers.batterystatustest.dll.compressed");
            symbolNames.Add("hpi.wrappers.batterystatustest", "costura.hpi.wrappers.batterystatustest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.cpustresscomponenttest", "costura.hpi.wrappers.cpustresscomponenttest.dll.compressed");
            symbolNames.Add("hpi.wrappers.cpustresscomponenttest", "costura.hpi.wrappers.cpustresscomponenttest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.cpustresscomponenttestfast", "costura.hpi.wrappers.cpustresscomponenttestfast.dll.compressed");
            symbolNames.Add("hpi.wrappers.cpustresscomponenttestfast", "costura.hpi.wrappers.cpustresscomponenttestfast.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.cpustresstest", "costura.hpi.wrappers.cpustresstest.dll.compressed");
            symbolNames.Add("hpi.wrappers.cpustresstest", "costura.hpi.wrappers.cpustresstest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.crashtoolwrapper", "costura.hpi.wrappers.crashtoolwrapper.dll.compressed");
            symbolNames.Add("hpi.wrappers.crashtoolwrapper", "costura.hpi.wrappers.crashtoolwrapper.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.diskreadverify", "costura.hpi.wrappers.diskreadverify.dll.compressed");
            symbolNames.Add("hpi.wrappers.diskreadverify", "costura.hpi.wrappers.diskreadverify.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.displaytest", "costura.hpi.wrappers.displaytest.dll.compressed");
            symbolNames.Add("hpi.wrappers.displaytest", "costura.hpi.wrappers.displaytest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.draganddroptest", "costura.hpi.wrappers.draganddroptest.dll.compressed");
            symbolNames.Add("hpi.wrappers.draganddroptest", "costura.hpi.wrappers.draganddroptest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.extendeddstwrapper", "costura.hpi.wrappers.extendeddstwrapper.dll.compressed");
            symbolNames.Add("hpi.wrappers.extendeddstwrapper", "costura.hpi.wrappers.extendeddstwrapper.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.irqtest", "costura.hpi.wrappers.irqtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.irqtest", "costura.hpi.wrappers.irqtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.longkeyboardtest", "costura.hpi.wrappers.longkeyboardtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.longkeyboardtest", "costura.hpi.wrappers.longkeyboardtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.mediastress", "costura.hpi.wrappers.mediastress.dll.compressed");
            symbolNames.Add("hpi.wrappers.mediastress", "costura.hpi.wrappers.mediastress.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.pingtest", "costura.hpi.wrappers.pingtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.pingtest", "costura.hpi.wrappers.pingtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.pointertest", "costura.hpi.wrappers.pointertest.dll.compressed");
            symbolNames.Add("hpi.wrappers.pointertest", "costura.hpi.wrappers.pointertest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.romtest", "costura.hpi.wrappers.romtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.romtest", "costura.hpi.wrappers.romtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.shortdstwrapper", "costura.hpi.wrappers.shortdstwrapper.dll.compressed");
            symbolNames.Add("hpi.wrappers.shortdstwrapper", "costura.hpi.wrappers.shortdstwrapper.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.smartcheckwrapper", "costura.hpi.wrappers.smartcheckwrapper.dll.compressed");
            symbolNames.Add("hpi.wrappers.smartcheckwrapper", "costura.hpi.wrappers.smartcheckwrapper.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.storagediscovery", "costura.hpi.wrappers.storagediscovery.dll.compressed");
            symbolNames.Add("hpi.wrappers.storagediscovery", "costura.hpi.wrappers.storagediscovery.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.uefimemorytest", "costura.hpi.wrappers.uefimemorytest.dll.compressed");
            symbolNames.Add("hpi.wrappers.uefimemorytest", "costura.hpi.wrappers.uefimemorytest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.videoextendedmemorytest", "costura.hpi.wrappers.videoextendedmemorytest.dll.compressed");
            symbolNames.Add("hpi.wrappers.videoextendedmemorytest", "costura.hpi.wrappers.videoextendedmemorytest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.videopalettetest", "costura.hpi.wrappers.videopalettetest.dll.compressed");
            symbolNames.Add("hpi.wrappers.videopalettetest", "costura.hpi.wrappers.videopalettetest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.videoshortmemorytest", "costura.hpi.wrappers.videoshortmemorytest.dll.compressed");
            symbolNames.Add("hpi.wrappers.videoshortmemorytest", "costura.hpi.wrappers.videoshortmemorytest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.webcamtest", "costura.hpi.wrappers.webcamtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.webcamtest", "costura.hpi.wrappers.webcamtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.wifiirqtest", "costura.hpi.wrappers.wifiirqtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.wifiirqtest", "costura.hpi.wrappers.wifiirqtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.wifiromtest", "costura.hpi.wrappers.wifiromtest.dll.compressed");
            symbolNames.Add("hpi.wrappers.wifiromtest", "costura.hpi.wrappers.wifiromtest.pdb.compressed");
            assemblyNames.Add("hpi.wrappers.wirelesstest", "costura.hpi.wrappers.wirelesstest.dll.compressed");
            symbolNames.Add("hpi.wrappers.wirelesstest", "costura.hpi.wrappers.wirelesstest.pdb.compressed");
            assemblyNames.Add("htmlsanitizationlibrary", "costura.htmlsanitizationlibrary.dll.compressed");
            assemblyNames.Add("interfaces", "costura.interfaces.dll.compressed");
            symbolNames.Add("interfaces", "costura.interfaces.pdb.compressed");
            assemblyNames.Add("microsoft.aspnetcore.authorization", "costura.microsoft.aspnetcore.authorization.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.hosting.abstractions", "costura.microsoft.aspnetcore.hosting.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.hosting.server.abstractions", "costura.microsoft.aspnetcore.hosting.server.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.http.abstractions", "costura.microsoft.aspnetcore.http.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.http", "costura.microsoft.aspnetcore.http.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.http.extensions", "costura.microsoft.aspnetcore.http.extensions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.http.features", "costura.microsoft.aspnetcore.http.features.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.mvc.abstractions", "costura.microsoft.aspnetcore.mvc.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.mvc.core", "costura.microsoft.aspnetcore.mvc.core.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.responsecaching.abstractions", "costura.microsoft.aspnetcore.responsecaching.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.routing.abstractions", "costura.microsoft.aspnetcore.routing.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.routing", "costura.microsoft.aspnetcore.routing.dll.compressed");
            assemblyNames.Add("microsoft.aspnetcore.webutilities", "costura.microsoft.aspnetcore.webutilities.dll.compressed");
            assemblyNames.Add("microsoft.deployment.windowsinstaller", "costura.microsoft.deployment.windowsinstaller.dll.compressed");
            assemblyNames.Add("microsoft.dotnet.platformabstractions", "costura.microsoft.dotnet.platformabstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.configuration.abstractions", "costura.microsoft.extensions.configuration.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.dependencyinjection.abstractions", "costura.microsoft.extensions.dependencyinjection.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.dependencymodel", "costura.microsoft.extensions.dependencymodel.dll.compressed");
            assemblyNames.Add("microsoft.extensions.fileproviders.abstractions", "costura.microsoft.extensions.fileproviders.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.logging.abstractions", "costura.microsoft.extensions.logging.abstractions.dll.compressed");
            assemblyNames.Add("microsoft.extensions.objectpool", "costura.microsoft.extensions.objectpool.dll.compressed");
            assemblyNames.Add("microsoft.extensions.options", "costura.microsoft.extensions.options.dll.compressed");
            assemblyNames.Add("microsoft.extensions.primitives", "costura.microsoft.extensions.primitives.dll.compressed");
            assemblyNames.Add("microsoft.net.http.headers", "costura.microsoft.net.http.headers.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("surecheckcomapi", "costura.surecheckcomapi.dll.compressed");
            symbolNames.Add("surecheckcomapi", "costura.surecheckcomapi.pdb.compressed");
            assemblyNames.Add("surecheckserver", "costura.surecheckserver.dll.compressed");
            symbolNames.Add("surecheckserver", "costura.surecheckserver.pdb.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
            assemblyNames.Add("system.componentmodel.primitives", "costura.system.componentmodel.primitives.dll.compressed");
            assemblyNames.Add("system.componentmodel.typeconverter", "costura.system.componentmodel.typeconverter.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
            assemblyNames.Add("system.reactive.core", "costura.system.reactive.core.dll.compressed");
            assemblyNames.Add("system.reactive.interfaces", "costura.system.reactive.interfaces.dll.compressed");
            assemblyNames.Add("system.reactive.linq", "costura.system.reactive.linq.dll.compressed");
            assemblyNames.Add("system.reactive.platformservices", "costura.system.reactive.platformservices.dll.compressed");
            assemblyNames.Add("system.reactive.windows.threading", "costura.system.reactive.windows.threading.dll.compressed");
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
            assemblyNames.Add("system.runtime.interopservices.runtimeinformation", "costura.system.runtime.interopservices.runtimeinformation.dll.compressed");
            assemblyNames.Add("system.text.encodings.web", "costura.system.text.encodings.web.dll.compressed");
            assemblyNames.Add("system.valuetuple", "costura.system.valuetuple.dll.compressed");
        }
    }
}
