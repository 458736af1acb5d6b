/*
 * The local web API that the main window's page talks to: an MVC host on Kestrel at
 * BaseUriFactory's address, whose controllers get the program's framework, director, settings,
 * system information, embedded files, main window and user interface. Touches no WPF type, so
 * it also runs where WPF does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using ToolFrameworkPackage;

namespace WelroLia
{
    public static class WebApiHost
    {
        public static IWebHostBuilder CreateBuilder(IToolFramework framework, ISureCheckDirector director, Settings settings,
            ISystemInfo systemInfo, ILocalizeContext localize, Func<IMainWindow> mainWindow, IUserInterface userInterface)
        {
            return new WebHostBuilder()
                .ConfigureServices(services =>
                {
                    services.AddSingleton(framework);
                    services.AddSingleton(director);
                    services.AddSingleton(settings);
                    services.AddSingleton(systemInfo);
                    services.AddSingleton(localize);
                    services.AddSingleton<IFileProvider>(new CustomFileSystem(typeof(WebApiHost).Assembly));
                    services.AddTransient(provider => mainWindow());
                    services.AddTransient(provider => userInterface);
                    services.AddMvc().ConfigureApplicationPartManager(manager =>
                    {
                        manager.ApplicationParts.Clear();
                        manager.ApplicationParts.Add(new LoadableTypesPart(typeof(WebApiHost).Assembly));
                    });
                })
                .Configure(app => app.UseMvc());
        }

        /// <summary>
        /// The controllers' assembly, offering only the types that load, since the window types
        /// do not where WPF is missing.
        /// </summary>
        private class LoadableTypesPart : ApplicationPart, IApplicationPartTypeProvider
        {
            private readonly Assembly assembly;

            public LoadableTypesPart(Assembly assembly)
            {
                this.assembly = assembly;
            }

            public override string Name => assembly.GetName().Name;

            public IEnumerable<TypeInfo> Types
            {
                get
                {
                    try
                    {
                        return assembly.GetTypes().Select(t => t.GetTypeInfo());
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).Select(t => t.GetTypeInfo());
                    }
                }
            }
        }

        public static IWebHost Start(IToolFramework framework, ISureCheckDirector director, Settings settings,
            ISystemInfo systemInfo, ILocalizeContext localize, Func<IMainWindow> mainWindow, IUserInterface userInterface)
        {
            IWebHost host = CreateBuilder(framework, director, settings, systemInfo, localize, mainWindow, userInterface)
                .UseKestrel()
                .UseUrls(BaseUriFactory.BaseUri)
                .Build();
            host.Start();
            return host;
        }
    }
}
