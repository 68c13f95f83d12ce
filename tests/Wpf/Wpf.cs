// Test-only stand-in for the WPF and WMI types that the view models touch, so that they run with no window.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxImage
    {
        Information
    }

    /// <summary>
    /// Shows nothing; records each text, so that a test reads what the user would have been told.
    /// </summary>
    public static class MessageBox
    {
        private static readonly List<string> shown = new List<string>();

        public static string[] Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        public static void Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Information)
        {
            lock (shown)
            {
                shown.Add(text);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class ComboBoxItem
    {
        public string Uid { get; set; }

        public object Content { get; set; }
    }

    public class ComboBox
    {
        public object SelectedItem { get; set; }
    }

    public class MenuItem
    {
        public string Uid { get; set; }
    }

    public class ListBox
    {
        public List<object> Items { get; } = new List<object>();
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs each action at once, one at a time.
    /// </summary>
    public class Dispatcher
    {
        public void Invoke(Action action)
        {
            lock (this)
            {
                action();
            }
        }
    }
}

// Namespaces that the view models import and use nothing of.
namespace System.Windows.Documents
{
    public class FlowDocument
    {
    }
}

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Resources
{
    public class ResXFileRef
    {
    }
}

namespace Microsoft.VisualBasic.ApplicationServices
{
    public class User
    {
    }
}

namespace System.Management
{
    /// <summary>
    /// "win32_bios" gives one instance whose SerialNumber is this machine's name.
    /// </summary>
    public class ManagementClass
    {
        public ManagementClass(string path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            var bios = new ManagementObject();
            bios.Properties["SerialNumber"] = new PropertyData { Value = Environment.MachineName };
            return new ManagementObjectCollection { bios };
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObject
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }
}
