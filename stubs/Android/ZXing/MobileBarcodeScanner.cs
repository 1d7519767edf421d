// Stand-in for ZXing.Net.Mobile's scanner: a scan waits for the device, which "reads" the text
// the person types (Device.CompleteScan) or cancels (Back).
using System.Threading.Tasks;
using Android.StandIn;

namespace ZXing
{
    public class Result
    {
        public Result(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app)
        {
        }

        public Task<Result> Scan()
        {
            var scan = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.PendingScan = scan;
            return scan.Task;
        }
    }
}
