/*
 * The object that the main window hands to its browser as ObjectForScripting: page script calls
 * these methods through window.external, and each raises the event the window listens to.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Interfaces;
using ToolFrameworkPackage;

namespace SureCheckComServer
{
    public class COMUpdateEventArgs : EventArgs
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    [ComVisible(true)]
    public class Api
    {
        public event EventHandler<object> FullScreenEvent;
        public event EventHandler<object> RestoreDownEvent;
        public event EventHandler<bool> RightToLeftTextFlowEvent;
        public event EventHandler<bool> LeftToRightTextFlowEvent;
        public event EventHandler<object> ZoomInEvent;
        public event EventHandler<object> ZoomOutEvent;
        public event EventHandler<COMUpdateEventArgs> COMPropertyUpdate;

        public Window MainWindow { get; }
        public ISystemInfo SystemInfo { get; }
        public ISureCheckDirector Director { get; }
        public Settings Settings { get; }
        public IToolFramework Framework { get; }
        public ILocalizeContext LocalizeContext { get; }
        public string BaseUri => WelroLia.BaseUriFactory.BaseUri;

        public Api(Window mainWindow, object owner, ISystemInfo systemInfo, ISureCheckDirector director,
            Settings settings, IToolFramework framework, ILocalizeContext localizeContext)
        {
            MainWindow = mainWindow;
            SystemInfo = systemInfo;
            Director = director;
            Settings = settings;
            Framework = framework;
            LocalizeContext = localizeContext;
        }

        public void FullScreen() => FullScreenEvent?.Invoke(this, null);
        public void RestoreDown() => RestoreDownEvent?.Invoke(this, null);
        public void RightToLeftTextFlow() => RightToLeftTextFlowEvent?.Invoke(this, true);
        public void LeftToRightTextFlow() => LeftToRightTextFlowEvent?.Invoke(this, true);
        public void ZoomIn() => ZoomInEvent?.Invoke(this, null);
        public void ZoomOut() => ZoomOutEvent?.Invoke(this, null);

        public void UpdateProperty(string name, object value)
        {
            COMPropertyUpdate?.Invoke(this, new COMUpdateEventArgs { Name = name, Value = value });
        }
    }
}
