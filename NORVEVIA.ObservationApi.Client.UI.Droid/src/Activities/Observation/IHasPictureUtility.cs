/*
 * Declares a contract for any type that exposes an IPictureUtility through a read-only property.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public interface IHasPictureUtility
    {
        #region Public properties

        IPictureUtility PictureUtility { get; }

        #endregion
    }
}
