/*
 * Declares an empty public class that holds no fields or methods.
 */
namespace SydeLix.MultiFamily.Views
{
    public class ViewPageNavigationVIew
    {
    }
}
