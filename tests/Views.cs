// Test-only stand-in for SELNEDOR's PushWindow and PullWindow: SelectRequest answers with what the test set.
namespace SELNEDOR.Views
{
    public class PushWindow
    {
        /// <summary>
        /// Paths joined as the window joins them ("a;b;"), and the target client's ID or "".
        /// </summary>
        public static string Request, Save, TargetId = "";

        public bool SelectRequest(out string request, out string save, out string targetId)
        {
            request = Request;
            save = Save;
            targetId = TargetId;
            return true;
        }
    }

    public class PullWindow : PushWindow
    {
    }
}
