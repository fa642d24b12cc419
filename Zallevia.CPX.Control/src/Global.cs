/*
 * Declares the handler shape for receiving a posted text message.
 */
namespace Zallevia.CPX.Control
{
  public delegate void PostMessageEventHandler(string message);
}
