// Stands in for WAF's System.Waf.Applications.IView (not served): a view that a view model is bound to.
namespace System.Waf.Applications
{
    public interface IView
    {
        object DataContext { get; set; }
    }
}
