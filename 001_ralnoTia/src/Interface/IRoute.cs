/*
 * An internal interface whose implementers return a route path string.
 */
namespace ralnoTia.Interface
{
    interface IRoute
    {
        string GetRoutePath();
    }
}
