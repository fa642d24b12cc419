/*
 * Declares a contract for producing edit and display text for an IOChannel and for applying edited
 * text back to it.
 */
namespace Zallevia.CPX.Control
{
  using Zallevia.CPX.Control.Model;

  public interface IIOChannelFormat
  {
    string GetEditText(IOChannel channel);

    void SetEditText(IOChannel channel, string value);

    string GetDisplayText(IOChannel channel);
  }
}
