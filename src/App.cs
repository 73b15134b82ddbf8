using System.Windows;

namespace GallaFen
{
    /// <summary>
    /// App.xaml etkileşim mantığı
    /// </summary>
    public partial class App : Application
    {
    }
}
