using System.Windows;

namespace PM5000RC
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App
    {
    }
}
