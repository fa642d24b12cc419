/*
 * Builds a terminal from two order codes: the electric code is parsed first, and its pneumatic
 * interface letter decides whether an MPA parser reads the pneumatic code.
 */
namespace Zallevia.CPX.OrderCode
{
    public class CPXTerminal
    {
        public ElectricPart ElectricPart;
        public PneumaticPart PneumaticPart;

        public void Init(string ElectricOrderCode,string PneumaticOrderCode)
        {
            ElectricPart = new ElectricPart();
            ElectricPart.Init(ElectricOrderCode);

            // Reset so that a repeated Init with interface "Z" or an unlisted letter leaves no
            // earlier part, and the pneumatic code is then ignored.
            PneumaticPart = null;
            
            switch (ElectricPart.PneumaticInterface) {
                case "Z":    // no pneumatig interface
                    break;
                case "F":    // Zallevia MPA
                case "D":    // Zallevia CP-valves / -clusters
                    PneumaticPart = new MPA();
                    break;
            }

            if (PneumaticPart != null)
                PneumaticPart.Init(PneumaticOrderCode);
        }
    }
}
