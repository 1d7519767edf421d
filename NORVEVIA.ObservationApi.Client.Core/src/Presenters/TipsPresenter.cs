/*
 * Presenter that, when its view is created, logs the call, loads the tips collection and hands it
 * to the view.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters {
    public class TipsPresenter : PresenterBase, ITipsPresenter {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passes the context id on unchanged to PresenterBase.
        /// </summary>
        public TipsPresenter(string contextId)
            : base(contextId) {
        }

        public void OnCreate(ITipsView view) {
            Log.Info(m => m("TipsPresenter - OnCreate"));

            // Tips are loaded again on each OnCreate call, and a null view throws only after the
            // loading is done.
            TipsCollection tips = TipsLoader.GetTipsCollection();
            view.SetTips(tips);
        }
    }
}
