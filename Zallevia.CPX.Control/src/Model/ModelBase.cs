/*
 * Declares an empty base for model classes, adding nothing to BaseObject.
 */
namespace Zallevia.CPX.Control.Model
{
  public class ModelBase : BaseObject
  {
    public ModelBase()
    { }
  }
}
