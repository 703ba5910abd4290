/*
 * Runs an action synchronously on the application's UI dispatcher, blocking until it finishes.
 */
using System;
using System.Windows;

namespace SimRaceTool.Desktop.Utils
{
    public static class ThreadUtils
    {
        public static void UpdateUI(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
