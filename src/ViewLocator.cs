/*
 * Maps each view-model to its view by renaming the type's full name and creating that type through
 * reflection, showing a "Not Found" text block when no such type exists.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using System;
using dranetix.ViewModels;

namespace dranetix
{
    public class ViewLocator : IDataTemplate
    {
        public bool SupportsRecycling => false;

        public Control Build(object? data)
        {
            // Every "ViewModel" is replaced, namespace included: dranetix.ViewModels.HomeViewModel
            // maps to dranetix.Views.HomeView.
            var name = data.GetType().FullName!.Replace("ViewModel", "View");
            // A name without an assembly qualifier is only looked up in this assembly and the core
            // library.
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control) Activator.CreateInstance(type)!;
            }
            else
            {
                return new TextBlock { Text = "Not Found: " + name };
            }
        }

        public bool Match(object? data)
        {
            // Null and non-view-model data are rejected.
            return data is ViewModelBase;
        }
    }
}
