using System.Windows;

namespace SolvoDex
{
    public partial class App : Application
    {
    }
}
