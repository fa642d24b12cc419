/*
 * Pairs a menu number with the visibility strings for one parameter setting; both remain settable
 * after construction.
 */
namespace Zallevia.CPX.Control
{
    public class ParameterSetting2CI2DO
    {
        public int Menu { get; set; }
        public string[] Visibilities { get; set; }

        public ParameterSetting2CI2DO(int Menu, string[] Visibilities)
        {
            this.Menu = Menu;
            this.Visibilities = Visibilities;
        }
    }
}
