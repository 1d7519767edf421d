/*
 * Contract for a view that displays a collection of tips.
 */
using NORVEVIA.ObservationApi.Client.Core.TipsModels;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
  public interface ITipsView
  {
    void SetTips(TipsCollection tips);
  }
}
