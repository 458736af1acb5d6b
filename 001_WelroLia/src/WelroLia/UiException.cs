/*
 * Carries only a settable message text and does not derive from Exception.
 */
namespace WelroLia
{
    public class UiException
    {
        public string Message { get; set; }
        public UiException()
        {
        }
    }
}
