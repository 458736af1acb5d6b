/*
 * The contracts between the program's windows, its web API and its director: localized text, the
 * window and user-interface operations the API and the pipes call, and the shapes of the test
 * groups the page lists.
 */
using System.Collections.Generic;
using ToolFrameworkPackage;

namespace Interfaces
{
    public enum TextFlowDirection
    {
        LeftToRight,
        RightToLeft
    }

    public interface ILocalizer
    {
        string GetLocalizedString(string key);
    }

    /// <summary>
    /// The director as the web API sees it: its groups and whether any of them is a system-test view.
    /// </summary>
    public interface ISureCheckDirector : ILocalizer
    {
        bool HasSystemTests { get; }

        IEnumerable<IToolGroup> ToolGroups();
    }

    public interface IWindowProperty
    {
        double Top { get; }
        double Left { get; }
        double ActualHeight { get; }
        double ActualWidth { get; }
        System.Windows.FlowDirection FlowDirection { get; }
    }

    public interface IMainWindow
    {
        void FullScreen();
        void RestoreDown();
        void IncreaseSize();
        void DecreaseSize();
        void ShowUI();
        void HideUI();
        void ShutDown();
        void ShutdownApplication();
        void ExportLogs();
    }

    public interface IUserInterface
    {
        void SetTextFlowDirection(TextFlowDirection textFlow);
    }

    public interface ITestInstanceComponent
    {
        string ErrorCode { get; set; }
        string Id { get; set; }
        State State { get; set; }
        string FailureId { get; set; }
    }

    public interface ITestGroupComponent
    {
        string Name { get; set; }
        bool IsView { get; set; }
        List<WelroLia.WebApi.TestComponent> Tools { get; }
    }
}

namespace WelroLia.WebApi
{
    using System;
    using Interfaces;

    /// <summary>
    /// One group as api/groupload lists it.
    /// </summary>
    public class TestGroupComponent : ITestGroupComponent
    {
        public string Name { get; set; }
        public bool IsView { get; set; }
        public List<TestComponent> Tools { get; } = new List<TestComponent>();
    }

    /// <summary>
    /// One test of a group, with its staging state, its last result and one row per instance.
    /// </summary>
    public class TestComponent
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Instructions { get; set; }
        public string AdditionalInfo { get; set; }
        public State State { get; set; }
        public State LastResult { get; set; }
        public List<ITestInstanceComponent> Instances { get; } = new List<ITestInstanceComponent>();
    }
}
