// Test-only stand-in for SolvoDex's Service view: the list of connected clients that ServiceViewModel fills.
using System.Windows.Controls;

namespace SolvoDex.Views
{
    public class Service
    {
        public ListBox clients = new ListBox();
    }
}
