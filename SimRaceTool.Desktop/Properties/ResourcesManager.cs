/*
 * Exposes a single shared Resources object through a lazily created singleton; changing the
 * culture raises a change on that property so bindings to it read the strings again.
 */
using Prism.Mvvm;
using System;
using System.Globalization;

namespace SimRaceTool.Desktop.Properties
{
    internal class ResourcesManager: BindableBase
    {
        static readonly Lazy<ResourcesManager> lazy = new Lazy<ResourcesManager>(() => new ResourcesManager());
        public Resources Resources { get; } = new Resources();

        public static ResourcesManager Instance { get { return lazy.Value; } } 

        private ResourcesManager() { 
        }

        public void ChangeCulture(string name)
        {                                     
            // Throws for a name no known culture matches.
            Resources.Culture = CultureInfo.GetCultureInfo(name);          
            RaisePropertyChanged(nameof(Resources));
        }
    }
}
