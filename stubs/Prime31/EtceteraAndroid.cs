// Stand-in for the Prime31 Etcetera Android plug-in (not the plug-in itself): an alert is printed through Engine.Log
// and stays open until the host answers it with EtceteraAndroidManager.AnswerAlert or CancelAlert.
using System;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        // Title of the alert on screen, null when none is open.
        public static string openAlert { get; internal set; }

        public static void showAlert(string title, string message, string positiveButton)
        {
            openAlert = title;
            Engine.Log("[alert] " + title + ": " + message + " [" + positiveButton + "]");
        }
    }

    public static class EtceteraAndroidManager
    {
        public static event Action<string> alertButtonClickedEvent;
        public static event Action alertCancelledEvent;

        // The player presses the alert's button with that text; false when no alert is open.
        public static bool AnswerAlert(string button)
        {
            if (EtceteraAndroid.openAlert == null) return false;
            EtceteraAndroid.openAlert = null;
            alertButtonClickedEvent?.Invoke(button);
            return true;
        }

        // The player dismisses the alert (back key); false when no alert is open.
        public static bool CancelAlert()
        {
            if (EtceteraAndroid.openAlert == null) return false;
            EtceteraAndroid.openAlert = null;
            alertCancelledEvent?.Invoke();
            return true;
        }
    }
}
