using Prism.Mvvm;
using System.Windows.Controls;

namespace SimRaceTool.Desktop.Models;

internal class OverlayManager : BindableBase
{
    private readonly Dictionary<string, Page> Pages = new Dictionary<string, Page>();
    /// <summary>
    /// Lazy builds the single instance on first access, once even under concurrent access.
    /// </summary>
    private static readonly Lazy<OverlayManager> lazy = new Lazy<OverlayManager>(() => new OverlayManager());
    public static OverlayManager Instance => lazy.Value;

    private OverlayManager()
    { }

    private Page _Content;
    public Page Content
    {
        get { return _Content; }
        set { SetProperty(ref _Content, value); }
    }

    /// <summary>
    /// type must be a Page with a public parameterless constructor. Pages are cached by full type
    /// name and reused with their state. newInstance instead builds a new page on each call and
    /// leaves the cache alone. A type whose FullName is null is ignored.
    /// </summary>
    public void Show(Type type, bool newInstance = false)
    {
        var name = type.FullName;
        if (name != null)
        {
            if (newInstance)
            {
                Content = (Page)Activator.CreateInstance(type);
                return;
            }

            Pages.TryGetValue(name, out var page);
            if (page == null)
            {
                page = (Page)Activator.CreateInstance(type);
                Pages[name] = page;
            }

            Content = page;
        }
    }

    public void Dismiss()
    {
        Content = null;
    }
}
