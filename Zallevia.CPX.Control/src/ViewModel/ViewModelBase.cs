/*
 * Declares an empty base for view models, adding nothing to BaseObject.
 */
namespace Zallevia.CPX.Control.ViewModel
{
  public class ViewModelBase : BaseObject
  {
    public ViewModelBase()
    { }
  }
}
