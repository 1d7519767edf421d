/*
 * Declares the configuration view: plain messages and a yes/no alert whose positive button
 * receives an Action.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IConfigurationView
    {
        void DisplayMessage(string message);
        void ShowYesNoAlertToUser(string title, string message, Action positiveButtonAction);
    }
}
