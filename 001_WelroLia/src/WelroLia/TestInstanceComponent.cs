/*
 * Holds a test component's id, state, error code and failure id in settable properties behind
 * ITestInstanceComponent.
 */
using Interfaces;

namespace WelroLia
{
    class TestInstanceComponent : ITestInstanceComponent
    {
        public string ErrorCode { get; set; }
        public string Id { get; set; }
        public ToolFrameworkPackage.State State { get; set; }
        public string FailureId { get; set; }
    }
}
