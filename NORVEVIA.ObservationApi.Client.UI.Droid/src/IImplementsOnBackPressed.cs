/*
 * Declares a single method, OnBackPressed, that returns a bool.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    public interface IImplementsOnBackPressed
    {
        bool OnBackPressed();
    }
}
