/*
 * Implemented by MPA; CPXTerminal calls Init with the pneumatic code.
 */
namespace Zallevia.CPX.OrderCode
{
    public interface PneumaticPart
    {
        void Init(string ordercode);
    }

}
