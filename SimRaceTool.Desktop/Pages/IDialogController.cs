namespace SimRaceTool.Desktop.Pages
{
    /// <summary>
    /// Shows one page as a dialog over the main page and takes it away. MainPage implements it and
    /// hands itself to each page it hosts.
    /// </summary>
    public interface IDialogController
    {
        void Show(Page page);

        void Dismiss();
    }
}
