// Stands in for WAF's System.Waf.Applications.Controller (not served): the base of the application's controllers.
namespace System.Waf.Applications
{
    public abstract class Controller
    {
    }
}
