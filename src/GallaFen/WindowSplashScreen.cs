using System.Windows;

namespace GallaFen
{
    /// <summary>
    /// Finestra di avvio (splash screen) dell'installatore
    /// </summary>
    public class WindowSplashScreen : Window
    {
    }
}
