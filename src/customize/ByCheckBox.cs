using System.Windows.Controls;

namespace BririRia.customize
{
    /// <summary>
    /// A check box that does not change itself when clicked: the Click handler reads IsChecked
    /// as the state before the click and sets the new state.
    /// </summary>
    public class ByCheckBox : CheckBox
    {
        protected override void OnToggle()
        {
        }
    }
}
