using System.Threading;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// Ids for views made in code. They count up from 1 and stay below the range aapt gives
    /// resources (0x00FFFFFF and under), so they never equal a layout's id.
    /// </summary>
    public static class ViewIdGenerator
    {
        private static int _nextId = 1;

        public static int GenerateViewId()
        {
            while (true)
            {
                var current = _nextId;
                var next = current + 1;
                if (next > 0x00FFFFFF)
                {
                    next = 1;
                }
                if (Interlocked.CompareExchange(ref _nextId, next, current) == current)
                {
                    return current;
                }
            }
        }
    }
}
