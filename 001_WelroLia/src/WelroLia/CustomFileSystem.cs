/*
 * Serves files embedded in an assembly by rewriting each requested path into dotted resource-name
 * form before asking an inner EmbeddedFileProvider. File lookups and directory listings both go
 * through TransformPath; Watch forwards its filter unchanged.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System.IO;
using System.Reflection;

namespace WelroLia
{
    public class CustomFileSystem : IFileProvider
    {
        private EmbeddedFileProvider embeddedFileProvider;
        public CustomFileSystem(Assembly assembly)
        {
            embeddedFileProvider = new EmbeddedFileProvider(assembly);
        }

        private string TransformPath(string path)
        {
            // The root, "" or a single character such as "/", is passed through untouched.
            if (path.Length <= 1)
                return path;
            string dir = Path.GetDirectoryName(path);
            string file = Path.GetFileName(path);
            string baseDir = "/Resources.";

            // Avoids doubling the prefix when the caller already supplied it.
            if (path.StartsWith(baseDir))
                baseDir = "/";

            // Only the directory part has '-' and '@' turned into '_'; the file name keeps them.
            path = Path.Combine(dir.Replace("-", "_").Replace("@", "_"), file);

            string assemblyPath = path.Replace("\\", ".");

            // On Windows, "/css/site.css" gives "\css\site.css", then "css.site.css", then
            // "/Resources.css.site.css". The ".1" and ".4" replacements run over the whole result,
            // file name included.
            return (baseDir + assemblyPath.Substring(1)).Replace(".1", "._1").Replace(".4", "._4");
        }
        public IFileInfo GetFileInfo(string subpath)
        {
            return embeddedFileProvider.GetFileInfo(TransformPath(subpath));
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return embeddedFileProvider.GetDirectoryContents(TransformPath(subpath));
        }

        public IChangeToken Watch(string filter)
        {
            return embeddedFileProvider.Watch(filter);
        }
    }
}
