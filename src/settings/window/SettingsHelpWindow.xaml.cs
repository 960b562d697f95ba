/*
 * Help window owned by the given window; a mouse-up whose source is ShadowGrid reactivates the
 * owner and closes this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BririRia.settings.window;

public partial class SettingsHelpWindow : Window
{
    public SettingsHelpWindow(Window owner)
    {
        InitializeComponent();
        Owner = owner;
    }

    private void SettingsHelpWindow_OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Clicks on other elements report a different source, so they leave the window open.
        if (Equals(e.Source, ShadowGrid))
        {
            Owner.Activate();
            Close();
        }
    }
}
